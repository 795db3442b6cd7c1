/*
 * Answers an API query for the Mercury RT device's current channel values. Handle first checks
 * that a method is open and that a method computer exists. It then looks up the device by name,
 * casts it to IValuesOutputDevice, and copies the values from GetCurrentChannelValues into a new
 * MercuryRtComputedValues response.
 */
using Privenex.Application.Api.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Devices;
using MediatR;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Utility.Messaging.Protocols.MercuryRt;

namespace Privenex.Application.Devices.Commands.MercuryRt
{
    public class GetComputedValuesHandler : IApiQueryHandler<MercuryRtRequestValues,
        MercuryRtComputedValues>
    {
        private readonly IDomainApp _app;
        private readonly OutputDeviceLocator _outputDeviceLocator;

        public GetComputedValuesHandler(IDomainApp app, OutputDeviceLocator outputDeviceLocator)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _outputDeviceLocator = outputDeviceLocator ?? throw new ArgumentNullException(nameof(outputDeviceLocator));
        }

        public Task<MercuryRtComputedValues> Handle(MercuryRtRequestValues request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Both guards run before the device lookup. Without an open method, or without a
            // running measurement, the query fails with InvalidOperationException and no values
            // are read.
            if (_app.Method == null)
            {
                throw new InvalidOperationException("Method not open, cannot query data.");
            }

            if (_app.MethodComputer == null)
            {
                throw new InvalidOperationException("Measurement is not running, cannot query data.");
            }

            // The direct cast throws InvalidCastException if the located device does not implement
            // IValuesOutputDevice.
            var valuesOutputDevice = (IValuesOutputDevice)_outputDeviceLocator("Mercury RT");
            var values = valuesOutputDevice.GetCurrentChannelValues();
            var response = new MercuryRtComputedValues();
            response.Values.AddRange(values);
            // Nothing here is awaited, so the result is wrapped in an already completed task.
            return Task.FromResult(response);
        }
    }
}
