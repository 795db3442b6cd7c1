/*
 * Saves a generic script document by taking a snapshot of the base view model's state and sending
 * it through MediatR as a SaveGenericScript request. Editing, the compile command and the shared
 * fields come from ScriptDocumentViewModel.
 */
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Scripts.Commands;
using Privenex.Application.Requests.Scripts.Dtos;
using Privenex.Application.Requests.Scripts.Services;
using MediatR;

namespace MideNia.Common.Scripts.ViewModels
{
    public class GenericScriptDocumentViewModel : ScriptDocumentViewModel
    {
        public GenericScriptDocumentViewModel(GenericScriptDocumentDto dto, IScriptingService scriptingService, IMediator mediator) :
            base(dto, scriptingService, mediator)
        {
        }

        public override async Task SaveChanges()
        {
            var dto = GetDto();
            // ConfigureAwait(true) resumes on the captured context, which is normally the UI
            // thread.
            await Mediator.Send(new SaveGenericScript(dto)).ConfigureAwait(true);
        }

        private GenericScriptDocumentDto GetDto()
        {
            return new GenericScriptDocumentDto
            {
                Name = Name,
                Code = Code,
                AssemblyReferences = AssemblyReferences.ToList(),
                GlobalsType = GlobalsType,
                Imports = Imports.ToList(),
                ScriptFolderPath = ScriptFolderPath
            };
        }
    }
}
