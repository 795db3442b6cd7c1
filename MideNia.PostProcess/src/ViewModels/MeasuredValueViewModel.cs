/*
 * A measured-value item for post-processing. It lets the user unselect a value only when the value
 * comes from a probe or a custom value script and the base class also allows it. The unselect is
 * done by sending a selection update with false through the mediator, for the method id the item
 * was created with.
 */
using System.Threading.Tasks;
using System.Windows.Media;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Options;
using MediatR;

namespace MideNia.PostProcess.ViewModels;

public class MeasuredValueViewModel : MeasuredValueViewModelBase
{
    readonly string _associatedMethodId;
    readonly IMediator _mediator;

    public MeasuredValueViewModel(string associatedMethodId, IMediator mediator, ProbeComputedQuantityItem item,
        ComputedValueOriginDto valueOrigin, bool isAvailable, Color graphColor, int decimalPlaces) : base(
        item, valueOrigin, isAvailable, graphColor, decimalPlaces)
    {
        _associatedMethodId = associatedMethodId;
        _mediator = mediator;
    }


    protected override bool CanUnselectValue()
    {
        // Both conditions must hold, so a value of any other origin, such as Input, can never be
        // unselected here, whatever the base says.
        return (ValueOrigin == ComputedValueOriginDto.Probe ||
               ValueOrigin == ComputedValueOriginDto.CustomValueScript) && base.CanUnselectValue();
    }

    protected override async Task UnselectComputedValueAsync(ValueConfigDto dto)
    {
        // ConfigureAwait(true) resumes on the captured synchronization context, so whatever
        // follows this await stays on the UI thread.
        await _mediator.Send(new UpdateComputedValueSelection(_associatedMethodId, dto, false)).ConfigureAwait(true);
    }
}
