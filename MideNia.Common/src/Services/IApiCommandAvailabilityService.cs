using System;
using Privenex.Application.Requests.Common.Services;

namespace MideNia.Common.Services
{
    /// <summary>
    /// Blocks remote API commands while the user works in the UI; IsBusy tells the API it is
    /// blocked.
    /// </summary>
    public interface IApiCommandAvailabilityService : IUserInteractionService
    {
        void BlockApiCommands();
        void AllowApiCommands();
        IDisposable BlockApiCommandsScope();
    }
}
