/*
 * Temperature query sent as the bare text ?T; its response type is PixConnectMainTemperature.
 */
using JetBrains.Annotations;
using MediatR;
using Utility.Messaging.Processors;

namespace Utility.Messaging.Protocols.PixConnect
{
    public class PixConnectReadMainTemperature : IRequest<PixConnectMainTemperature>
    {
        internal const string MessageName = "?T";

        [Pure]
        internal static string ToSerializedString()
        {
            return MessageName;
        }
    }
}
