/*
 * Finds message types by reflection and classifies them by the MediatR interfaces they implement.
 * ScanAssembliesForPublicMessageTypes keeps exported types that are public, carry
 * DataContractAttribute and classify as a command, query or event. For each query it also collects
 * the result type, which must pass the same public and attribute test. Those result types are
 * appended once each, after all assemblies have been scanned. GetValidMessageTypeNameFromAttribute
 * gives the name a type is registered under, taken from its DataContract Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using MediatR;
using Utility.Messaging.Utilities;

namespace Utility.Messaging.Resolvers
{
	public static class MessageTypeScanner
	{
	    [NotNull]
        public static IEnumerable<Type> ScanAssembliesForPublicMessageTypes([NotNull] params Assembly[] messageAssemblies)
		{
            if (messageAssemblies == null)
                throw new ArgumentNullException(nameof(messageAssemblies));

            var publicMessageTypes = new List<Type>();

			var resultPublicTypes = new List<Type>();

            foreach (Assembly assembly in messageAssemblies)
            {
                // AddRange enumerates the Where at once, so the predicate fills resultPublicTypes
                // as a side effect before the result types are appended below.
                publicMessageTypes.AddRange(assembly
                                                .ExportedTypes
                                                .Where(t => IsPublicKnownMessageTypeWithAttribute(t, resultPublicTypes)));
            }

            // Distinct drops a result type returned by several queries. For example, two queries
            // that both answer with one status type give a single entry.
            publicMessageTypes.AddRange(resultPublicTypes.Distinct());

            return publicMessageTypes;
		}

		/// <summary>
		/// The checks run in a fixed order: IRequest gives Command, then IBaseRequest gives Query,
		/// then INotification gives Event, and anything else is Other. A type that matches one of
		/// these together with an interface its branch forbids throws ArgumentException instead of
		/// being classified.
		/// </summary>
		public static MessageKind GetMessageType([NotNull] Type messageType)
		{
			TypeInfo type = messageType.GetTypeInfo();

			if (typeof(IRequest).GetTypeInfo().IsAssignableFrom(type))
			{
				if (typeof(INotification).GetTypeInfo().IsAssignableFrom(type))
					throw new ArgumentException($"Command '{messageType.Name}' must not implement 'INotification' interface.", nameof(messageType));

				return MessageKind.Command;
			}

			if (typeof(IBaseRequest).GetTypeInfo().IsAssignableFrom(type))
			{
				if (typeof(IRequest).GetTypeInfo().IsAssignableFrom(type))
					throw new ArgumentException($"Query '{messageType.Name}' must not implement 'IRequest' interface.", nameof(messageType));

				if (typeof(INotification).GetTypeInfo().IsAssignableFrom(type))
					throw new ArgumentException($"Query '{messageType.Name}' must not implement 'INotification' interface.", nameof(messageType));

				return MessageKind.Query;
			}

			if (typeof(INotification).GetTypeInfo().IsAssignableFrom(type))
			{
				if (typeof(IRequest).GetTypeInfo().IsAssignableFrom(type))
					throw new ArgumentException($"Event '{messageType.Name}' must not implement 'IRequest' interface.", nameof(messageType));

				if (typeof(IBaseRequest).GetTypeInfo().IsAssignableFrom(type))
					throw new ArgumentException($"Event '{messageType.Name}' must not implement 'IBaseRequest' interface.", nameof(messageType));

				return MessageKind.Event;
			}

			return MessageKind.Other;
		}

        private static bool IsPublicKnownMessageTypeWithAttribute(Type messageType, IList<Type> outputResultPublicTypes)
        {
            if (messageType == null)
                throw new ArgumentNullException(nameof(messageType));

            if (outputResultPublicTypes == null)
                throw new ArgumentNullException(nameof(outputResultPublicTypes));

            // Non-public or unattributed types are skipped before classification, so the interface
            // checks in GetMessageType only throw for candidate message types.
            if (!IsPublicTypeWithAttribute(messageType))
                return false;

            MessageKind messageKind = GetMessageType(messageType);

            switch (messageKind)
            {
                case MessageKind.Command:
                    return true;

                case MessageKind.Query:
                    // The query's result type is taken from its IRequest<> implementation through
                    // TypeHelper.GetGenericType. A result type that fails the public and attribute
                    // test stops the whole scan with ArgumentException.
                    var resultType = TypeHelper.GetGenericType(messageType, typeof(IRequest<>));

                    if (!IsPublicTypeWithAttribute(resultType))
                        throw new ArgumentException($"The result type {resultType.Name} of command type {messageType.Name} is not public or is not decorated with DataContractAttribute.", nameof(resultType));

                    outputResultPublicTypes.Add(resultType);

                    return true;

                case MessageKind.Event:
                    return true;

                case MessageKind.Other:
                    return false;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static bool IsPublicTypeWithAttribute(Type messageType)
        {
            if (messageType == null)
                throw new ArgumentNullException(nameof(messageType));

            var info = messageType.GetTypeInfo();

            // IsPublic is false for nested types, even public nested ones, so those never qualify.
            if (!info.IsPublic)
                return false;

            // The attribute must be declared on the type itself, because inherited attributes are
            // not searched here.
            if (!info.GetCustomAttributes(typeof(DataContractAttribute), false).Any())
                return false;

            return true;
        }

        [NotNull]
        internal static string GetValidMessageTypeNameFromAttribute([NotNull] Type messageType)
        {
            if (messageType == null)
                throw new ArgumentNullException(nameof(messageType));

            var dataContract = messageType.GetTypeInfo().GetCustomAttribute<DataContractAttribute>();

            if (dataContract == null)
                throw new ArgumentException($"Specified message type {messageType.Name} does not have DataContractAttribute attribute.", nameof(messageType));

            // Name is set only when given explicitly, as in [DataContract(Name = "Ping")], which
            // yields Ping. A bare [DataContract] leaves Name null, and the check below then
            // throws.
            var contractName = dataContract.Name;

            if (string.IsNullOrWhiteSpace(contractName))
                throw new ArgumentException($"Specified message type {messageType.Name} has empty or whitespace name.", nameof(messageType));

            return contractName;
        }
	}
}
