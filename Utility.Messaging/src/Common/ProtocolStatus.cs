using System;

namespace Utility.Messaging.Common
{
    /// <summary>
    /// Flags may be combined. None means the client neither waits for replies nor checks them.
    /// </summary>
    [Flags]
    public enum CommunicationResponseBehaviors
    {
        None = 0,

        /// <summary>
        /// If specified the client waits for responses (i.e. replies to commands/queries).
        /// If the server does not send a reply an exception is thrown by the client when receive times out.
        /// Note that when unsolicited messages are expected events are encapsulated into messages.
        /// </summary>
        WaitForCommandReply = 0x1,

        /// <summary>
        /// If specified the client checks the response message's transaction number (if server replies) is equal
        /// to the transaction number of the sent request message.
        /// </summary>
        CheckMessageTransactionNumber = 0x2,
        
        /// <summary>
        /// Only viable using both of the other two flags, since quality of the program/server.
        /// </summary>
        FullyCheckedApi = WaitForCommandReply | CheckMessageTransactionNumber,
    }

    /// <summary>
    /// The numbers are sent in status replies, so existing values must not change. The gaps leave
    /// room for new codes.
    /// </summary>
    public enum CommunicationStatusCode
    {
        Ok = 0,
        InvalidJsonToken = 10,
        SurplusJsonData = 11,
        UnsupportedJsonToken = 20,
        MissingMessageName = 30,
        DuplicateMessageName = 40,
        DuplicateTransactionNumber = 50,
        MessageTypeCouldNotBeResolved = 60,
        InvalidMessageType = 70,
        InvalidTransactionNumber = 80,
        MessageTypeNotSupported = 90,
        FaultExceptionWhenExecuting = 100,
        UnknownMessageToken = 110,
        UnsupportedMessageType = 130,
        UserInteractionRequiredFault = 160,
        InvalidOperationFaultWhenExecuting = 170,
        MissingExecutionHandlerFault = 180,
        QueryReturnedNullFault = 190,
        InvalidDataFormat = 200,
        // Codes the device protocols report (Utility.Messaging.Protocols).
        Error = 210,
        ExecutionTimedOut = 220,
        ParameterInvalid = 230,
        IndexUnknown = 240,
        NegativeAcknowledgeging = 250,
    }
}
