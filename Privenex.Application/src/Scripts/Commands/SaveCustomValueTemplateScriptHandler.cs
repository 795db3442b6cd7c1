/*
 * Passes the template code in the request straight to the script manager's
 * SetCustomValueScriptTemplate. Nothing is checked or converted here, and the call completes
 * synchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Scripts.Commands;
using Privenex.Domain.Scripts;
using Utility.QueueableRequest;

namespace Privenex.Application.Scripts.Commands
{
    public class SaveCustomValueTemplateScriptHandler : IQueueableRequestHandler<SaveCustomValueTemplateScript>
    {
        private readonly ICustomValueScriptManager _scriptManager;

        public SaveCustomValueTemplateScriptHandler(ICustomValueScriptManager scriptManager)
        {
            _scriptManager = scriptManager ?? throw new ArgumentNullException(nameof(scriptManager));
        }
        public Task Handle(SaveCustomValueTemplateScript request, CancellationToken cancellationToken)
        {
            _scriptManager.SetCustomValueScriptTemplate(request.ScriptTemplateCode);
            return Task.CompletedTask;
        }
    }
}
