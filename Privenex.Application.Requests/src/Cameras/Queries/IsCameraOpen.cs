/*
 * Skippable MediatR query answered with a bool. CanSkipQueue is fixed at construction and defaults
 * to false.
 */
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Requests.Cameras.Queries;

public class IsCameraOpen : ISkippableRequest<bool>
{
    #region Constructor

    public IsCameraOpen(bool canSkipQueue = false)
    {
        CanSkipQueue = canSkipQueue;
    }

    #endregion Constructor

    #region Methods

    public bool CanSkipQueue { get; }

    #endregion Methods
}
