/*
 * Loads a method for read-only use and picks the offline or realtime path by the repository's
 * runtime type.
 */
using System;
using Privenex.Domain.Methods;

namespace Privenex.Domain.Repositories
{
    public static class MethodRepositoryExtensions
    {
        public static Method LoadMethodAsReadOnly(this IMultipleEntitiesRepository repository, string methodName)
        {
            if (repository is IOfflineMethodRepository offlineMethodRepository)
            {
                var recordRepository = offlineMethodRepository.CreateRecordRepository(methodName);

                // Records are tried in FindAll order; ones that load as null are skipped, and the
                // first loaded method is returned with serialization turned off.
                foreach (var recordId in recordRepository.FindAll())
                {
                    Method method = recordRepository.TryLoad(recordId);
                    if (method != null)
                    {
                        method.PreventSerialization = true;
                        return method;
                    }
                }

                // Reached when the method has no records or none of them loads.
                throw new InvalidOperationException($"No record folder found for the specified method: '{methodName}'.");
            }

            if (repository is IRealtimeMethodRepository realtimeMethodRepository)
            {
                return realtimeMethodRepository.LoadAsReadOnly(methodName);
            }

            // Any other repository type, and a null repository, ends here.
            throw new ArgumentException("Realtime or Offline method repository is expected.");
        }
    }
}
