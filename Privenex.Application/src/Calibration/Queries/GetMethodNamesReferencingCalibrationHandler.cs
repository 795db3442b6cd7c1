/*
 * Returns the names of methods that reference a calibration, read from one of two caches. Is3D
 * selects the 3D cache, otherwise the 2D cache is used, and the same Get lookup is made with the
 * calibration name. Unlike the neighbouring handlers, it is a MediatR request handler rather than
 * a queueable one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Common;
using Privenex.Domain.Utilities;
using MediatR;

namespace Privenex.Application.Calibration.Queries
{
    public class GetMethodNamesReferencingCalibrationHandler :
        IRequestHandler<GetMethodNamesReferencingCalibration, IReadOnlyList<string>>
    {
        private readonly IMethodsReferencingCalibration2dCache _methodsReferencingCalibration2dCache;
        private readonly IMethodsReferencingCalibration3dCache _methodsReferencingCalibration3dCache;

        public GetMethodNamesReferencingCalibrationHandler(
            IMethodsReferencingCalibration2dCache methodsReferencingCalibration2dCache,
            IMethodsReferencingCalibration3dCache methodsReferencingCalibration3dCache)
        {
            _methodsReferencingCalibration2dCache = methodsReferencingCalibration2dCache ?? throw new ArgumentNullException(nameof(methodsReferencingCalibration2dCache));
            _methodsReferencingCalibration3dCache = methodsReferencingCalibration3dCache ?? throw new ArgumentNullException(nameof(methodsReferencingCalibration3dCache));
        }

        public Task<IReadOnlyList<string>> Handle(GetMethodNamesReferencingCalibration request, CancellationToken cancellationToken)
        {
            // Only one cache is consulted per request, so a name that exists as both a 2D and a 3D
            // calibration returns only the list for the dimension the flag selects.
            return Task.FromResult(request.Is3D ? _methodsReferencingCalibration3dCache.GetMethodNamesReferencingCalibration(request.CalibrationName) : _methodsReferencingCalibration2dCache.GetMethodNamesReferencingCalibration(request.CalibrationName));
        }
    }
}
