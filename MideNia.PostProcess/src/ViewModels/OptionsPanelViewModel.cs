/*
 * The post-processing options panel, which adds nothing to the shared computation-options view
 * model: its constructor passes all five dependencies to the base, and the class also exposes
 * IOptionsPanelViewModel.
 */
using Privenex.Application.Requests.Methods.Factories;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Commands;
using MideNia.Common.Measurement.ViewModels;
using MediatR;
using Sentinel.Licensing;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.PostProcess.ViewModels;

public class OptionsPanelViewModel : ComputationOptionsViewModel, IOptionsPanelViewModel
{
    public OptionsPanelViewModel(IMediator mediator, IDialogService dialogService, IComputationOptionsFactory optionsFactory, ILicenseManager licenseManager, ICorrespondenceFindingModeSelectorViewModel correspondenceFindingModeSelector)
        : base(mediator, dialogService, optionsFactory, licenseManager,
            correspondenceFindingModeSelector)
    {
    }
}
