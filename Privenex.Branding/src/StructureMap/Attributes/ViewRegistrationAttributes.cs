using System;

namespace Privenex.Branding.StructureMap.Attributes
{
    /// <summary>
    /// Lifetimes a branded view can be registered with.
    /// </summary>
    public static class RegisterType
    {
        public enum ViewType
        {
            Transient
        }
    }

    /// <summary>
    /// Marks the lifetime a branded view is registered with.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class RegisterTypeAttribute : Attribute
    {
        public RegisterTypeAttribute(RegisterType.ViewType viewType)
        {
        }
    }

    /// <summary>
    /// Which members of a branded view a brand may not replace.
    /// </summary>
    public enum SuppressedMembers
    {
        AllPublic
    }

    /// <summary>
    /// Marks the members of a branded view that a brand may not replace.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class SuppresserAttribute : Attribute
    {
        public SuppresserAttribute(SuppressedMembers members)
        {
        }
    }
}
