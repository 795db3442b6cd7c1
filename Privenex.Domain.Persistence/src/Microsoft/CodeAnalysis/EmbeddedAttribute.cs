/*
 * Declares an internal, data-free marker attribute in the Microsoft.CodeAnalysis namespace that
 * can be applied to most kinds of types and members.
 */
namespace Microsoft.CodeAnalysis
{
    [global::System.AttributeUsage(
        global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct |
        global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor |
        global::System.AttributeTargets.Method | global::System.AttributeTargets.Property |
        global::System.AttributeTargets.Field | global::System.AttributeTargets.Event |
        global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
    internal sealed class EmbeddedAttribute : global::System.Attribute
    {
        public EmbeddedAttribute()
        {
        }
    }
}
