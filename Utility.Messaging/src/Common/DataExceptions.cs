using System;
using JetBrains.Annotations;

namespace Utility.Messaging.Common
{
    /// <summary>
    /// Can be thrown from both client and server side.
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class CommunicationException : Exception
    {
        /// <summary>
        /// Null means the failure is not tied to any transaction.
        /// </summary>
        [CanBeNull]
        public int? TransactionNumber { get; }

        public CommunicationStatusCode Code { get; }

        /// <summary>
        /// Ok is rejected because an exception must always carry a failure code.
        /// </summary>
        public CommunicationException(int? transactionNumber, CommunicationStatusCode code, [NotNull] string errorMessage)
            : base(errorMessage)
        {
            if (code == CommunicationStatusCode.Ok)
                throw new InvalidOperationException("Cannot create exception with error code Ok.");
            TransactionNumber = transactionNumber;
            Code = code;
        }

        [NotNull]
        public override string ToString()
        {
            // For example, transaction 5 with code InvalidJsonToken and text "bad" gives "<5>
            // [InvalidJsonToken] bad". A null number leaves the angle brackets empty.
            return $"<{TransactionNumber}> [{Code}] {Message}";
        }
        
    }

    /// <summary>
    /// A CommunicationException thrown by Client when it was indicated by data the exception is thrown by the Server.
    /// </summary>
    /// <seealso cref="CommunicationException" />
    internal class ServerCommunicationException : CommunicationException
    {
        /// <summary>
        /// The base call reads statusData before the null check runs, so a null argument fails
        /// there first.
        /// </summary>
        public ServerCommunicationException(int? transactionNumber, [NotNull] StatusData statusData)
            : base(transactionNumber, statusData.StatusCode, statusData.Message)
        {
            if (statusData == null)
                throw new ArgumentNullException(nameof(statusData));
        }

        [NotNull]
        public override string ToString()
        {
            return "Server: " + base.ToString();
        }
    }

    /// <summary>
    /// Thrown to cancel a serializer command when the command requires user interaction.
    /// </summary>
    /// <seealso cref="Exception" />
    [UsedImplicitly]
    public class UserInteractionRequiredException : Exception
    {
        public UserInteractionRequiredException()
        {}

        public UserInteractionRequiredException([NotNull] string message)
            : base(message)
        {}

        public UserInteractionRequiredException([NotNull] string message, [CanBeNull] Exception innerException)
            : base(message, innerException)
        {}
    }
}
