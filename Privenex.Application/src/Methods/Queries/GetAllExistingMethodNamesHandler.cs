/*
 * Gathers method names for one dimensionality, chosen by request.Is3D. It reads both the realtime
 * and the offline repository of that dimensionality, joins the two sequences and removes
 * duplicates. Four repositories are injected, but each call reads only two of them. The result is
 * a new list returned as a completed task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Repositories;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Queries;

public class GetAllExistingMethodNamesHandler : IQueueableRequestHandler<GetAllExistingMethodNames, List<string>>
{
    /// <summary>
    /// The fields use the shared realtime and offline interfaces. The constructor asks for the
    /// dimension-specific interfaces so that dependency injection can supply a distinct repository
    /// for each one.
    /// </summary>
    private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
    private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
    private readonly IOfflineMethodRepository _offlineMethod2dRepository;
    private readonly IOfflineMethodRepository _offlineMethod3dRepository;

    public GetAllExistingMethodNamesHandler(IRealtimeMethod2dRepository realtimeMethod2dRepository,
        IRealtimeMethod3dRepository realtimeMethod3dRepository, IOfflineMethod2dRepository offlineMethod2dRepository,
        IOfflineMethod3dRepository offlineMethod3dRepository)
    {
        _realtimeMethod2dRepository = realtimeMethod2dRepository ??
                                     throw new ArgumentNullException(nameof(realtimeMethod2dRepository));
        _realtimeMethod3dRepository = realtimeMethod3dRepository ??
                                     throw new ArgumentNullException(nameof(realtimeMethod3dRepository));
        _offlineMethod2dRepository =
            offlineMethod2dRepository ?? throw new ArgumentNullException(nameof(offlineMethod2dRepository));
        _offlineMethod3dRepository =
            offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
    }

    public Task<List<string>> Handle(GetAllExistingMethodNames request, CancellationToken cancellationToken)
    {
        // Realtime names come first, then offline names. For example, realtime ["A","B"] and
        // offline ["B","C"] give ["A","B","C"].
        var result = request.Is3D
            ? _realtimeMethod3dRepository.FindAll().Concat(_offlineMethod3dRepository.FindAll())
            : _realtimeMethod2dRepository.FindAll().Concat(_offlineMethod2dRepository.FindAll());
        // Distinct uses the default string comparer, which is case-sensitive, so "a" and "A" both
        // stay. The first occurrence of each name keeps its position.
        return Task.FromResult(result.Distinct().ToList());
    }
}
