/*
 * MediatR notification carrying the new ComputationRangeDto; its IsDirectionReversed tells
 * handlers whether the range runs backwards.
 */
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Notifications;

public class ComputationRangeChanged : INotification
{
    public ComputationRangeChanged(ComputationRangeDto range)
    {
        Range = range;
    }

    public ComputationRangeDto Range { get; }
}
