/*
 * Adapts the shared realtime method file-info logic to 2D methods. The generic base is closed over
 * Calibration2D and given the 2D realtime and offline repositories. The queueable request
 * interface only wraps the base's result in a completed task.
 */
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Devices;
using Privenex.Domain.Repositories;
using Privenex.Services.Accounts;

namespace Privenex.Application.Methods.Queries
{
    /// <summary>
    /// Handler for <see cref="GetRealtimeMethodFileInfo2D"/>
    /// </summary>
    public class GetRealtimeMethodFileInfo2DHandler :
        GetRealtimeMethodFileInfoHandlerBase<Calibration2D>,
        IQueueableRequestHandler<GetRealtimeMethodFileInfo2D, RealtimeMethodFileInfoDto>
    {
        /// <summary>
        /// The 2D repository interfaces injected here are what bind the base to 2D methods. All the
        /// other dependencies are passed to the base unchanged.
        /// </summary>
        public GetRealtimeMethodFileInfo2DHandler(
            InputDeviceLocator inputDeviceLocator,
            OutputDeviceLocator outputDeviceLocator,
            IDomainApp domainApp,
            ILoginService loginService,
            IRealtimeMethod2dRepository realtimeMethodRepository,
            IOfflineMethod2dRepository offlineMethodRepository,
            IRepository<Calibration2D> calibrationRepository)
            : base(inputDeviceLocator, outputDeviceLocator, domainApp, loginService,
                realtimeMethodRepository, offlineMethodRepository, calibrationRepository)
        {
        }

        public Task<RealtimeMethodFileInfoDto> Handle(GetRealtimeMethodFileInfo2D request, CancellationToken cancellationToken)
        {
            // The base Handle returns the DTO itself, so the work runs on the calling thread and
            // Task.FromResult only wraps the result.
            return Task.FromResult(Handle(request));
        }
    }
}
