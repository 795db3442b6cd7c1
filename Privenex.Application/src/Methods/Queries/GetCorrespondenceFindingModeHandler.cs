/*
 * Returns the correspondence finding mode of an open 3D method, converted to its DTO type. The
 * requested method must be open in the domain app and its configuration must be a MethodConfig3D.
 * Otherwise Handle throws an ArgumentException instead of returning a task.
 */
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Common.Requests;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using System;
using System.Threading.Tasks;
using Utils.Common.Extensions;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Queries
{
	public class GetCorrespondenceFindingModeHandler : IQueueableRequestHandler<GetCorrespondenceFindingMode, CorrespondenceFindingModeDto>
	{
		private readonly IDomainApp _app;

		public GetCorrespondenceFindingModeHandler(IDomainApp app)
		{
			_app = app ?? throw new ArgumentNullException(nameof(app));
		}

		public Task<CorrespondenceFindingModeDto> Handle(GetCorrespondenceFindingMode request, System.Threading.CancellationToken cancellationToken)
		{
			if (!request.TryGetMethodIdentity(_app, out var method))
				throw new ArgumentException("Requested method is not open.");

			if (!(method.MethodConfig is MethodConfig3D methodConfig3D))
				throw new ArgumentException("3D method is requested.");

			return Task.FromResult(methodConfig3D.CorrespondenceFindingMode.ConvertTo<CorrespondenceFindingModeDto>());
		}
	}
}
