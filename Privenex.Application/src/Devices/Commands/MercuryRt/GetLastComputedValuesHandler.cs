/*
 * Answers an API query for the Mercury RT device's last known values. It applies the same request,
 * open-method and method-computer guards as the current-values query. It then locates the device
 * by name, casts it to IValuesOutputDevice, and copies the result of GetLastKnownValues into a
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
    public class GetLastComputedValuesHandler
        : IApiQueryHandler<MercuryRtRequestLastComputedValues, MercuryRtComputedValues>
    {
        private readonly IDomainApp _app;
        private readonly OutputDeviceLocator _outputDeviceLocator;

        public GetLastComputedValuesHandler(IDomainApp app, OutputDeviceLocator outputDeviceLocator)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _outputDeviceLocator = outputDeviceLocator ?? throw new ArgumentNullException(nameof(outputDeviceLocator));
        }

        public Task<MercuryRtComputedValues> Handle(MercuryRtRequestLastComputedValues request,
            CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // These guards mean last known values are also only served while a method is open and
            // a method computer exists. Otherwise an InvalidOperationException is raised.
            if (_app.Method == null)
            {
                throw new InvalidOperationException("Method not open, cannot query data.");
            }

            if (_app.MethodComputer == null)
            {
                throw new InvalidOperationException("Measurement is not running, cannot query data.");
            }

            var valuesOutputDevice = (IValuesOutputDevice)_outputDeviceLocator("Mercury RT");
            // This call is the only difference from GetComputedValuesHandler, which reads
            // GetCurrentChannelValues instead.
            var lastValues = valuesOutputDevice.GetLastKnownValues();
            var response = new MercuryRtComputedValues();
            response.Values.AddRange(lastValues);
            // The response is built synchronously and returned as a completed task.
            return Task.FromResult(response);
        }
    }
}
