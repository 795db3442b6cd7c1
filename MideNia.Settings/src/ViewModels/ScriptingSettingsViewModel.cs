/*
 * Shows the custom value script template on the scripts settings page. OnSelectedAsync fetches the
 * scripting service and the template through the mediator and wraps them in an editable document
 * view model. OnSelectionChangingAsync saves that document, so it depends on OnSelectedAsync
 * having run first. The attribute has PropertyChanged.Fody weave change notification into the
 * public properties.
 */
using System;
using System.Threading.Tasks;
using Privenex.Application.Requests.Scripts.Queries;
using Privenex.Application.Requests.Scripts.Services;
using MideNia.Common.Scripts.ViewModels;
using MideNia.Settings.Resources;
using MediatR;
using PropertyChanged;

namespace MideNia.Settings.ViewModels;

[AddINotifyPropertyChangedInterface]
public class ScriptingSettingsViewModel : ISettingsViewModel
{
    private readonly IMediator _mediator;

    public ScriptingSettingsViewModel(IMediator mediator)
    {
        // Fails at construction rather than at the first Send when no mediator is supplied.
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
    }

    public string Name => Strings.Scripts;

    public bool IsSupportedByLicense()
        => true;

    public CustomValueScriptDocumentViewModel CustomValueTemplateScript { get; private set; }

    public async Task OnSelectedAsync()
    {
        var scriptingService = await _mediator
            .Send(new GetScriptingService())
            .ConfigureAwait(true);

        var customValueTemplateScriptDto = await _mediator
            .Send(new GetCustomValueScriptTemplate("template", string.Empty, null, false))
            .ConfigureAwait(true);

        // Each selection builds a new document view model, which replaces any unsaved instance
        // from an earlier selection.
        CustomValueTemplateScript = new CustomValueScriptDocumentViewModel(
            customValueTemplateScriptDto,
            scriptingService,
            _mediator, 
            isReadOnly: false
        );
    }

    public async Task OnSelectionChangingAsync()
    {
        // If OnSelectedAsync has not completed, CustomValueTemplateScript is still null and this
        // throws NullReferenceException.
        await CustomValueTemplateScript.SaveChanges().ConfigureAwait(true);
    }
}
