/*
 * Design-time graph panel on GraphPanelViewModelBase whose description source returns an empty
 * list, so activation adds no line series and the plot keeps only the axes and legend.
 */
using System.Threading.Tasks;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Infrastructure;
using MediatR;

namespace MideNia.Common.Graph.ViewModels
{
	internal class DesignGraphPanelViewModel : GraphPanelViewModelBase<DesignComputedValuesDescDto>
	{
		public DesignGraphPanelViewModel(IMediator mediator, IUiUpdateTimer uiTimer)
			: base(mediator, uiTimer)
		{
		}

		protected override Task<System.Collections.Generic.List<DesignComputedValuesDescDto>> GetComputedValueDescriptionDtosAsync()
		{
			// An empty list rather than null still reaches the base loop and the final
			// InvalidatePlot call; it simply adds no series.
			return Task.FromResult(new System.Collections.Generic.List<DesignComputedValuesDescDto>());
		}
	}
}
