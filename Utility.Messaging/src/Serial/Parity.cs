using System.ComponentModel;
using JetBrains.Annotations;

namespace Utility.Messaging.Serial
{
    /// <summary>
    /// Specifies the parity bit for a RS-232 serial port.
    /// </summary>
    [PublicAPI]
    public enum Parity
    {
        /// <summary>
        /// No parity check occurs.
        /// </summary>
        None,

        /// <summary>
        /// Sets the parity bit so that the count of bits set is an odd number.
        /// </summary>
        Odd,

        /// <summary>
        /// Sets the parity bit so that the count of bits set is an even number.
        /// </summary>
        [UsedImplicitly] [EditorBrowsable(EditorBrowsableState.Never)]
        Even,

        /// <summary>
        /// Leaves the parity bit set to 1.
        /// </summary>
        [UsedImplicitly] [EditorBrowsable(EditorBrowsableState.Never)]
        Mark,

        /// <summary>
        /// Leaves the parity bit set to 0.
        /// </summary>
        [UsedImplicitly] [EditorBrowsable(EditorBrowsableState.Never)]
        Space
    }
}
