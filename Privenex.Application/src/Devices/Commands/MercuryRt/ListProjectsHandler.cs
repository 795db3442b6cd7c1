/*
 * Answers the Mercury RT query for available projects by returning the realtime method names
 * supplied by MethodRepositoryHelper.
 */
using Privenex.Application.Api.Queries;
using Privenex.Application.Common.Helpers;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.Messaging.Protocols.MercuryRt;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.MercuryRt
{
    public class ListProjectsHandler : IApiQueryHandler<MercuryRtListProjects, MercuryRtListedProjects>
    {
        private readonly MethodRepositoryHelper _repositoryHelper;

        public ListProjectsHandler(MethodRepositoryHelper repositoryHelper)
        {
            _repositoryHelper = repositoryHelper ?? throw new ArgumentNullException(nameof(repositoryHelper));
        }

        public Task<MercuryRtListedProjects> Handle(MercuryRtListProjects request, CancellationToken cancellationToken)
        {
            // The request is never read, so it is not null-checked. The reply holds exactly the
            // names GetRealtimeMethodNames returns.
            return Task.FromResult(new MercuryRtListedProjects(_repositoryHelper.GetRealtimeMethodNames()));
        }
    }
}
