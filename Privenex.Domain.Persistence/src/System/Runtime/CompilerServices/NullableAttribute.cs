#pragma warning disable 109

namespace System.Runtime.CompilerServices

{
    // A copy of the C# compiler's (internal) nullability metadata attribute that can be included in the project if needed.
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event |
        AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter,
        AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// Each byte holds one nullability state for the annotated type and for its nested type
        /// arguments, in order.
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte d)
        {
            // A single byte applies one state to the whole type.
            NullableFlags = new[] {d};
        }

        public NullableAttribute(byte[] d)
        {
            NullableFlags = d;
        }
    }
}
