using System.ComponentModel;
using JetBrains.Annotations;

namespace Utility.Messaging.Serial
{
    /// <summary>
    /// Specifies the number of stop bits used on the <see cref="ISerialPort"/> object.
    /// </summary>
    [PublicAPI]
    public enum StopBits
    {
        /// <summary>
        /// No stop bits are used. This value is not supported by the <see cref="Serial"/> class.
        /// </summary>
        [DefaultValue(StopBits.None)] [EditorBrowsable(EditorBrowsableState.Never)]
        None,

        /// <summary>
        /// One stop bit is used.
        /// </summary>
        One,

        /// <summary>
        /// Two stop bits are used.
        /// </summary>
        [DefaultValue(StopBits.Two)] [EditorBrowsable(EditorBrowsableState.Never)]
        Two,

        /// <summary>
        /// 1.5 stop bits are used. This value is not supported by the <see cref="Serial"/> class.
        /// </summary>
        OnePointFive
    }
}
