using System;

namespace Privenex.Domain.Devices
{
    /// <summary>
    /// Represents a specific exception thrown when the device is not able to connect to the com port.
    /// </summary>
    public class NotUseComPortConnectionException : Exception 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotUseComPortConnectionException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public NotUseComPortConnectionException(string message)
            : base(message)
        {
            
        }
    }
}
