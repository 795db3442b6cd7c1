/*
 * Reads the latest values of a realtime method's computed input values once and returns them as a
 * DTO. If the request does not resolve to an open realtime method, the result is null. A provider
 * built from the method's input value configs fills a dictionary with its last values. Those
 * values are then copied into an array ordered like the method's computed input value types, with
 * a zero timestamp.
 */
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Queries
{
	public class GetLiveInputValuesHandler : IQueueableRequestHandler<GetLiveInputValues, ComputedValuesDto>
	{
		private readonly IDomainApp _app;
		private readonly IInputValuesProviderFactory _inputValuesProviderFactory;

		public GetLiveInputValuesHandler(IDomainApp app, IInputValuesProviderFactory inputValuesProviderFactory)
		{
			_app = app ?? throw new ArgumentNullException(nameof(app));
			_inputValuesProviderFactory = inputValuesProviderFactory ?? throw new ArgumentNullException(nameof(inputValuesProviderFactory));
		}

		public Task<ComputedValuesDto> Handle(GetLiveInputValues request, System.Threading.CancellationToken cancellationToken)
		{
			if (!request.TryGetRealtimeMethodIdentity(_app, out var method))
				return Task.FromResult((ComputedValuesDto)null);

			// Only computed values whose id is marked as input are given to the provider factory.
			var computedInputValueConfigs = method.ComputedValues.Where(item => item.Id.IsInput).ToList();
			var computedInputValueIds = method.GetComputedInputValueTypes();
			using (var valuesProvider = _inputValuesProviderFactory.TryCreate(computedInputValueConfigs))
			{
				var returnDto = new ComputedValuesDto { TimeStampSeconds = 0, Values = new ComputedValueDto?[computedInputValueIds.Length] };

				var lastComputedInputValues = new Dictionary<ProbeValueId, ComputedValue>();
				valuesProvider.UpdateLastValues(0, lastComputedInputValues);
				for (int i = 0; i < computedInputValueIds.Length; i++)
				{
					// If the provider reported no value for a type, computedInputValue keeps its
					// default and is still converted. This way the result array always has one
					// slot for each type, in the same order.
					lastComputedInputValues.TryGetValue(computedInputValueIds[i], out var computedInputValue);
					returnDto.Values[i] = computedInputValue.ToComputedValueDto();
				}

				return Task.FromResult(returnDto);
			}
		}
	}
}
