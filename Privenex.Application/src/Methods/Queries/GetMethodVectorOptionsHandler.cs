/*
 * Returns the vector display options of a method open in the domain app as a DTO, and throws
 * InvalidOperationException when the requested method is not open.
 */
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Common;
using Privenex.Application.Common.Requests;
using System;
using System.Threading.Tasks;
using MediatR;

namespace Privenex.Application.Methods.Queries
{
	public class GetMethodVectorOptionsHandler : IRequestHandler<GetMethodVectorOptions, MethodVectorOptionsDto>
	{
		private readonly IDomainApp _app;

		public GetMethodVectorOptionsHandler(IDomainApp app)
		{
			_app = app ?? throw new ArgumentNullException(nameof(app));
		}

		public Task<MethodVectorOptionsDto> Handle(GetMethodVectorOptions request, System.Threading.CancellationToken cancellationToken)
		{
			if (!request.TryGetMethodIdentity(_app, out var method))
				throw new InvalidOperationException("Method must be open");

			// The options come from the open method's in-memory configuration rather than from a
			// repository, and the options assembler converts them.
			return Task.FromResult(OptionsAssembler.VectorDisplayOptionsToDto(method.MethodConfig.VectorOptions));
		}
	}
}
