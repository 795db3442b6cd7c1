using System;

namespace Privenex.Branding.StructureMap.Attributes
{
    /// <summary>
    /// Marks a view whose look follows the brand, naming the view model it shows.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class PrivenexBrandingViewAttribute : Attribute
    {
        public PrivenexBrandingViewAttribute(Type viewModelType)
        {
        }
    }
}
