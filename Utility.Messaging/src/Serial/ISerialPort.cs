using System;
using System.IO;
using JetBrains.Annotations;

namespace Utility.Messaging.Serial
{
    /// <summary>
    /// Idea is to let serializers use different Serial port API implementations (libraries).
    /// </summary>
    [PublicAPI]
    public interface ISerialPort : IDisposable
    {
        /// <summary>
        /// Writes use CreateWTimeoutStream, so a stalled port throws TimeoutException instead of
        /// blocking forever.
        /// </summary>
        bool IsOpen { get; }

        [NotNull]
        string NewLine { get; set; }

        /// <exception cref="TimeoutException">If write timeout occurs.</exception>
        int WriteTimeout { get; set; }

        /// <summary>
        /// Blocks until a NewLine delimiter arrives.
        /// </summary>
        [NotNull]
        string ReadLine();

        [NotNull]
        Stream CreateWTimeoutStream();
    }
}
