/*
 * Method-scoped command with no result that saves the open post-process method; it carries only
 * the method id, which is not null-checked.
 */
using Privenex.Application.Requests.Common.Requests;

using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands
{
    /// <summary>
    /// Saves the open Post-Process method.
    /// </summary>
    public class SaveOpenOfflineMethod : IMethodSpecificRequest
    {
        public SaveOpenOfflineMethod(string methodId)
        {
            
            MethodId = methodId;
        }

        public string MethodId { get; }
    }
}
