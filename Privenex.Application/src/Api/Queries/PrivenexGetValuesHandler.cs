/*
 * Reads channel values for the API from an output device found by name. It first checks the app
 * state in a fixed order: null request, then open method, then running measurement, and each
 * failure has its own exception. The request's LastKnown flag picks which of the device's two
 * value sets is returned.
 */
using Privenex.Application.Requests.Api.Dtos;
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Api.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Devices;

namespace Privenex.Application.Api.Queries
{
    /// <summary>
    /// Returns channel values from the output device named "Privenex API". It needs an open method and
    /// a running measurement.
    /// </summary>
    public class PrivenexGetValuesHandler :
        IApiQueryHandler<PrivenexGetValues, PrivenexComputedValues>
    {
        private readonly IDomainApp _app;
        private readonly OutputDeviceLocator _outputDeviceLocator;

        public PrivenexGetValuesHandler(IDomainApp app, OutputDeviceLocator outputDeviceLocator)
        {
            this._app = app ?? throw new ArgumentNullException(nameof(app));
            this._outputDeviceLocator = outputDeviceLocator ?? throw new ArgumentNullException(nameof(outputDeviceLocator));
        }

        public Task<PrivenexComputedValues> Handle(PrivenexGetValues request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (this._app.Method == null)
            {
                throw new InvalidOperationException("Method not open, cannot query data.");
            }

            if (this._app.MethodComputer == null)
            {
                throw new InvalidOperationException("Measurement is not running, cannot query data.");
            }

            const string outputDeviceName = "Privenex API";
#pragma warning disable 612
            // The locator is marked obsolete, and warning 612 is silenced just for this call. The
            // cast throws InvalidCastException if the device found does not implement
            // IValuesOutputDevice.
            var oldOutput = (IValuesOutputDevice)this._outputDeviceLocator.Invoke(outputDeviceName);
#pragma warning restore 612
            // When LastKnown is true the result comes from GetLastKnownValues, and when it is
            // false it comes from GetCurrentChannelValues. Either set is wrapped in a new
            // PrivenexComputedValues.
            var output = new PrivenexComputedValues(request.LastKnown ? oldOutput.GetLastKnownValues() : oldOutput.GetCurrentChannelValues());
            return Task.FromResult(output);
        }
    }
}
