/*
 * Turns batch computing mode on or off in the open realtime method's measurement config. This is
 * allowed only when the license manager reports the batch method feature as available. Without a
 * matching open realtime method, nothing changes and no license check is made.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using MediatR;
using Sentinel.Licensing;
using Utility.QueueableRequest;

namespace Privenex.Application.Measurement.Commands
{
    public class SetBatchComputingModeEnabledHandler : IQueueableRequestHandler<SetBatchComputingModeEnabled>
    {
        private readonly IDomainApp _app;
        private readonly ILicenseManager _licenseManager;

        public SetBatchComputingModeEnabledHandler(IDomainApp app, ILicenseManager licenseManager)
        {
            _app = app;
            _licenseManager = licenseManager;
        }

        public Task Handle(SetBatchComputingModeEnabled request, CancellationToken cancellationToken)
        {
            if (!request.TryGetRealtimeMethodIdentity(_app, out var method)) return Task.CompletedTask;

            // The license check sits between the method lookup and the write, so an unlicensed
            // request leaves the config unchanged and throws NotSupportedException.
            if (!_licenseManager.IsFeatureAvailable(Sentinel.Licensing.Feature.BatchMethod))
                throw new NotSupportedException("Unable to modify this feature, license is required.");

            method.MeasurementConfig.IsBatchComputingModeEnabled = request.IsEnabled;

            return Task.CompletedTask;
        }
    }
}
