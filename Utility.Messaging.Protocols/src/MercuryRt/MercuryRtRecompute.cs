/*
 * Parameterless request named RECOMPUTE that allows zero parameters and exposes its name and limit
 * only through IMercuryRtNamedMessage.
 */
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.MercuryRt
{
    public class MercuryRtRecompute : IRequest, IMercuryRtNamedMessage
    {
        internal const string MessageName = "RECOMPUTE";

        private const int MaxParamCount = 0;

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;
    }
}
