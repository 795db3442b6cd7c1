using System.ComponentModel;
using JetBrains.Annotations;

namespace Utility.Messaging.Serial
{
    /// <summary>
    /// Specifies the control protocol used in establishing a serial port communication.
    /// </summary>
    [PublicAPI]
    public enum Handshake
    {
        /// <summary>
        /// No control is used in the protocol.
        /// </summary>
        None,

        /// <summary>
        /// The XON/XOFF software control protocol is used. 
        /// The XOFF control is sent to stop the transmission of data and the XON control is sent to resume the transmission.
        /// </summary>
        [UsedImplicitly] [EditorBrowsable(EditorBrowsableState.Never)]
        XOnXOff,

        /// <summary>
        /// The RTS (request-to-send) hardware control protocol is used.
        /// The RTS signal is set to true if the byte can be transmitted (the internal input buffer has enough free space for a full dispatch-buffer),
        /// otherwise the RTS signal is set to false.
        /// </summary>
        RequestToSend,

        /// <summary>
        /// The RTS (request-to-send) hardware control protocol and XON/XOFF software controls are used.
        /// The RTS signal is set to true if the byte can be transmitted (the internal input buffer has enough free space for a full dispatch-buffer),
        /// otherwise the RTS signal is set to false.
        /// The XON control is sent if the internal input buffer has enough free space for a full dispatch-buffer,
        /// and the XOFF control is sent to stop the transmission of data.
        /// </summary>
        [UsedImplicitly] [EditorBrowsable(EditorBrowsableState.Never)]
        RequestToSendXOnXOff
    }
}
