/*
 * Creates real light control devices that share one mediator. It runs the blocking serial
 * detection on the thread pool so callers can await it; the result is null when no device is
 * detected.
 */
namespace Privenex.Domain.Devices.LightControl
{
    using System.Threading.Tasks;

    using MediatR;

    internal sealed class LightControlDeviceFactory : ILightControlDeviceFactory
    {
        private readonly IMediator _mediator;

        public LightControlDeviceFactory(IMediator mediator)
        {
            _mediator = mediator;
        }

        public ILightControlDevice CreateDevice()
        {
            return new LightControlDevice(_mediator);
        }

        public Task<LightControlDeviceInfo> TryDetectDeviceAsync(string portName, int timeoutMs)
        {
            return Task.Run(() => LightControlDevice.TryDetect(portName, timeoutMs));
        }
    }
}
