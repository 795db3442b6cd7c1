using Privenex.Application.Requests.Methods.Dtos;
using System.ComponentModel;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Graph.ViewModels;
using MediatR;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MideNia.Measurement.ViewModels
{
    /// <summary>
    /// Represents implementation of the <see cref="IGraphPanelViewModel"/> interface.
    /// </summary>
    public class GraphPanelViewModel : GraphPanelViewModelBase<ComputedValueDescriptionDto>, IGraphPanelViewModel
    {
        private bool _isReadOnly;

        /// <summary>
        /// Gets or sets a value indicating whether the plugin is in measurement mode.
        /// </summary>
        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly == value)
                {
                    return;
                }

                _isReadOnly = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsReadOnly)));
            }
        }

        /// <inheritdoc/>
        protected override bool SupportsBatchUpdates => true;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphPanelViewModel"/> class.
        /// </summary>
        public GraphPanelViewModel(IMediator mediator, IUiUpdateTimer uiTimer) : base(mediator, uiTimer)
        {
        }
        
        /// <inheritdoc/>
        protected override async Task<List<ComputedValueDescriptionDto>> GetComputedValueDescriptionDtosAsync()
        {
            // Computed values can only be listed for an open method; a missing method ID is
            // treated as a logic error and not as an empty list.
            if (MethodId == null)
            {
                throw new InvalidOperationException("Logic error - method is not open.");
            }

            // Context is kept on return so the caller can go on updating bound collections on the
            // UI thread.
            return await Mediator.Send(new GetComputedValuesDescription(MethodId)).ConfigureAwait(true);
        }
    }
}
