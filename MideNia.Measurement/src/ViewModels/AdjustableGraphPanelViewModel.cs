/*
 * Supplies the shared adjustable graph panel with computed-value descriptions for the open method
 * by sending a GetComputedValuesDescription query through MediatR. It also exposes the base
 * class's IsSuspended through the panel interface. MethodId comes from the base class and must be
 * set before the base class asks for descriptions.
 */
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Graph.ViewModels;
using MediatR;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MideNia.Measurement.ViewModels
{
    public class AdjustableGraphPanelViewModel : AdjustableGraphPanelViewModelBase<ComputedValueDescriptionDto>, IAdjustableGraphPanelViewModel
    {
        public AdjustableGraphPanelViewModel(IMediator mediator, IUiUpdateTimer uiTimer) : base(mediator, uiTimer)
        {
        }

        protected override async Task<List<ComputedValueDescriptionDto>> GetComputedValueDescriptionDtosAsync()
        {
            // A null MethodId means no method is open, so this throws instead of sending a query
            // that has no method to look up.
            if(MethodId == null)
                throw new InvalidOperationException("Logic error - method is not open.");

            return await Mediator.Send(new GetComputedValuesDescription(MethodId), default);
        }

        /// <summary>
        /// The explicit interface implementation reads and writes the base property, so callers
        /// that go through the interface and callers that use the class share one suspended state.
        /// </summary>
        bool IAdjustableGraphPanelViewModel.IsSuspended
        {
            get => IsSuspended;
            set => IsSuspended = value;
        }
    }
}
