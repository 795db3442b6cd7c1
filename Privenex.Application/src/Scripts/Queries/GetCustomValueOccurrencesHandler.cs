/*
 * Reports which saved methods use a given custom value, grouped into realtime 2D, realtime 3D,
 * offline 2D and offline 3D lists. For each repository, realtime methods are loaded read-only and
 * checked directly. Offline methods are searched record by record and count as users when any
 * record computes the value. The method open in the domain app is skipped in the repositories that
 * match its dimensionality, and a method that fails to load is logged and left out instead of
 * failing the whole query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Scripts.Dtos;
using Privenex.Application.Requests.Scripts.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.Scripts.Queries
{
    public class GetCustomValueOccurrencesHandler :
        IQueueableRequestHandler<GetCustomValueOccurrences, CustomValueOccurrencesDto>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(GetCustomValueOccurrencesHandler));
        private readonly IDomainApp _domainApp;
        private readonly IRealtimeMethod2dRepository _realtimeMethod2dRepository;
        private readonly IRealtimeMethod3dRepository _realtimeMethod3dRepository;
        private readonly IOfflineMethod2dRepository _offlineMethod2dRepository;
        private readonly IOfflineMethod3dRepository _offlineMethod3dRepository;

        public GetCustomValueOccurrencesHandler(IDomainApp domainApp,
                                                IRealtimeMethod2dRepository realtimeMethod2dRepository,
                                                IRealtimeMethod3dRepository realtimeMethod3dRepository,
                                                IOfflineMethod2dRepository offlineMethod2dRepository,
                                                IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            _domainApp = domainApp ?? throw new ArgumentNullException(nameof(domainApp));
            _realtimeMethod2dRepository = realtimeMethod2dRepository ?? throw new ArgumentNullException(nameof(realtimeMethod2dRepository));
            _realtimeMethod3dRepository = realtimeMethod3dRepository ?? throw new ArgumentNullException(nameof(realtimeMethod3dRepository));
            _offlineMethod2dRepository = offlineMethod2dRepository ?? throw new ArgumentNullException(nameof(offlineMethod2dRepository));
            _offlineMethod3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
        }

        public Task<CustomValueOccurrencesDto> Handle(GetCustomValueOccurrences request, CancellationToken cancellationToken)
        {
            // With no open method these fall back to null and false, so the 2D lists are passed
            // null as ignoredMethodName, and no id is skipped unless a repository lists a null id.
            var domainMethodId = _domainApp.Method?.Id;
            var domainMethodIs3d = _domainApp.Method?.Is3D ?? false;

            var dto = new CustomValueOccurrencesDto
            {
                Realtime2dMethods = GetOccurrences(request.CustomValueName, _realtimeMethod2dRepository, ignoredMethodName: domainMethodIs3d ? null : domainMethodId),
                Realtime3dMethods = GetOccurrences(request.CustomValueName, _realtimeMethod3dRepository, ignoredMethodName: domainMethodIs3d ? domainMethodId : null),
                Offline2DMethods = GetOccurrences(request.CustomValueName, _offlineMethod2dRepository, ignoredMethodName: domainMethodIs3d ? null : domainMethodId),
                Offline3DMethods = GetOccurrences(request.CustomValueName, _offlineMethod3dRepository, ignoredMethodName: domainMethodIs3d ? domainMethodId : null),
            };

            return Task.FromResult(dto);
        }

        /// <summary>
        /// Returns, in FindAll order, the ids of the methods in one repository that compute the
        /// custom value.
        /// </summary>
        private static IList<string> GetOccurrences(string customValueName,
                                                    IMultipleEntitiesRepository repository,
                                                    string ignoredMethodName)
        {
            var occurrences = new List<string>();
            foreach (var methodId in repository.FindAll())
            {
                if (methodId == ignoredMethodName)
                {
                    continue;
                }

                try
                {
                    // we need to handle offline methods separately
                    bool methodUsesCustomValue = false;
                    // The offline interface is tested first, so a repository that implements both
                    // interfaces is treated as offline.
                    if (repository is IOfflineMethodRepository offlineMethodRepository)
                    {
                        // Records are searched under the method id, and a match is reported under
                        // that method id, not under the record name.
                        var recordRepository = offlineMethodRepository.CreateRecordRepository(methodId);
                        foreach (var recordMethodName in recordRepository.FindAll())
                        {
                            var method = recordRepository.LoadAsReadOnly(recordMethodName);
                            methodUsesCustomValue = IsCustomValueUsedByMethod(customValueName, method);
                            // Stops at the first matching record. If no record matches, the flag
                            // keeps the last record's false, and with no records it stays false.
                            if (methodUsesCustomValue)
                            {
                                break;
                            }
                        }
                    }
                    // realtime
                    else if (repository is IRealtimeMethodRepository realtimeMethodRepository)
                    {
                        var method = realtimeMethodRepository.LoadAsReadOnly(methodId);
                        methodUsesCustomValue = IsCustomValueUsedByMethod(customValueName, method);
                    }
                    else
                    {
                        // This throw lands in the catch below, so an unsupported repository is
                        // logged once for each method and is not propagated.
                        throw new NotSupportedException("Repository type not supported.");
                    }

                    if (methodUsesCustomValue)
                    {
                        occurrences.Add(methodId);
                    }
                }
                catch (Exception e)
                {
                    // Any failure while loading or checking one method only drops that method from
                    // the result.
                    Log.Warn($"Method '{methodId}' cannot be loaded.", e);
                }
            }

            return occurrences;
        }

        private static bool IsCustomValueUsedByMethod(string customValueName, Method method)
        {
            // The match needs a custom value id whose probe id equals the name under C# string
            // equality, which is ordinal and case sensitive.
            return method.ComputedValues.Any(o => o.Id.IsCustomValue && o.Id.ProbeId == customValueName);
        }
    }
}
