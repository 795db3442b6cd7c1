/*
 * Declares the command payloads as MediatR requests. HpVideoRequestValues expects an HpVideoValues
 * reply, and HpVideoSetTargetsManually can be sent with or without awaiting
 * HpVideoTargetsSetManually.
 */
using MediatR;

namespace Utility.Messaging.Protocols.HpVideo
{
    public class HpVideoSearchTargets : IRequest
    {
    }

    public class HpVideoSetTargetsManually : IRequest<HpVideoTargetsSetManually>, IRequest
    {
    }

    public class HpVideoTargetsSetManually
    {
    }

    public class HpVideoStartMeasuring : IRequest
    {
    }

    public class HpVideoStopMeasuring : IRequest
    {
    }

    public class HpVideoRequestValues : IRequest<HpVideoValues>
    {
    }
}
