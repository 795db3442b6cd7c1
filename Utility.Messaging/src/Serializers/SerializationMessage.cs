/*
 * Wraps one non-null message payload with an optional transaction number for the serializers. Both
 * properties are get-only, and equality compares both by value.
 */
using System;
using Utility.Messaging.Common;

namespace Utility.Messaging.Serializers
{
    public class SerializationMessage : IEquatable<SerializationMessage>
    {
        /// <summary>
        /// Serialized message property name for message name.
        /// </summary>
        public const string MessageNameTag = "name";

        /// <summary>
        /// Serialized message property name for message transaction number.
        /// </summary>
        public const string MessageTransactionNumberTag = "tn";

        public int? TransactionNumber { get; }
        public object Object { get; }

        /// <summary>
        /// Keeps the exception's transaction number and carries a StatusData built from the
        /// exception as the payload.
        /// </summary>
        internal SerializationMessage(CommunicationException ex) : this(ex.TransactionNumber, new StatusData(ex))
        {
            if (ex == null)
                throw new ArgumentNullException(nameof(ex));
        }

        /// <summary>
        /// A message without transaction number.
        /// </summary>
        public SerializationMessage(object message) : this(null, message)
        {
        }

        public SerializationMessage(int? transactionNumber, object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj", "Object provided to SerializationMessage cannot be null.");

            // Nesting is refused, so Object is never itself a SerializationMessage.
            if (obj is SerializationMessage)
                throw new ArgumentException("Object must not be SerializationMessage, this is what it will get wrapped into.", "obj");

            TransactionNumber = transactionNumber;
            Object = obj;
        }

        /// <summary>
        /// Gives a new message with the same transaction number and a different payload; a reply to
        /// a message with TN 7 also carries TN 7.
        /// </summary>
        public SerializationMessage CreateNewWithTn(object obj)
        {
            return new SerializationMessage(TransactionNumber, obj);
        }

        public bool Equals(SerializationMessage other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Two null transaction numbers count as equal, and the payloads compare through their
            // own Equals.
            return TransactionNumber == other.TransactionNumber && Object.Equals(other.Object);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // The runtime types must match exactly, so an instance of a subclass never equals a
            // base instance.
            if (obj.GetType() != GetType())
                return false;

            return Equals((SerializationMessage) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null number hashes to 0, which leaves only the payload's hash. TN 5 gives (5 *
                // 397) ^ payload hash, that is 1985 ^ payload hash. unchecked lets the product
                // wrap instead of throwing in a checked build.
                return (TransactionNumber.GetHashCode() * 397) ^ Object.GetHashCode();
            }
        }

        public override string ToString()
        {
            // A null number prints as empty text, as in "TN: ; Object: ...".
            return $"TN: {TransactionNumber}; Object: {Object}";
        }
    }
}
