/*
 * Wires this module's views into the UI once the Prism container is ready. It resolves the
 * resource dictionary register and pairs each view type with the type it presents, in three
 * groups: camera and device controls, file-info views backed by application-layer DTOs, and
 * dialogs, editors and selectors backed by view models. Type registration is left empty, so
 * everything this module adds happens in OnInitialized.
 */
using MideNia.Common.Camera.Views;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Devices;
using MideNia.Common.Dialogs.Views;
using MideNia.Common.Dialogs.ViewModels;
using MideNia.Common.FileInfos;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Measurement.Views;
using MideNia.Common.Scripts.ViewModels;
using MideNia.Common.Scripts.Views;
using Prism.Ioc;
using Prism.Modularity;
using Utils.Wpf.Common.Generic;
using Application = Privenex.Application;

namespace MideNia.Common;

public class CommonModule : IModule
{
    /// <inheritdoc/>
    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
    }

    /// <inheritdoc/>
    public void OnInitialized(IContainerProvider containerProvider)
    {
        // Resolved here rather than in RegisterTypes because Prism calls OnInitialized after the
        // container is built, so the register can be obtained from it.
        var register = containerProvider.Resolve<IResourceDictionaryRegister>();

        register.RegisterDataTemplate<CameraControl, CameraControlViewModel>();
        register.RegisterDataTemplate<DeviceControl, DeviceControlViewModel>();

        // These seven pairs bind file-info views directly to DTO types from the application layer
        // instead of to view models, so a DTO that is moved or renamed has to be changed here as
        // well.
        register.RegisterDataTemplate<ErrorFileInfo, Application.Requests.Common.Dtos.ErrorFileInfoDto>();
        register.RegisterDataTemplate<OfflineMethodFileInfo, Application.Requests.Methods.Dtos.OfflineMethodFileInfoDto>();
        register.RegisterDataTemplate<RealtimeMethodFileInfo, Application.Requests.Methods.Dtos.RealtimeMethodFileInfoDto>();
        register.RegisterDataTemplate<MethodRecordFileInfo, Application.Requests.Methods.Dtos.MethodRecordInfoDto>();
        register.RegisterDataTemplate<LegacyMethodRecordFileInfo, Application.Requests.Methods.Dtos.LegacyMethodRecordInfoDto>();
        register.RegisterDataTemplate<CalibrationFileInfo, Application.Requests.Calibration.Dtos.CalibrationFileInfoDto>();
        register.RegisterDataTemplate<CameraModelFileInfo, Application.Requests.Calibration.Dtos.CameraModelFileInfoDto>();

        register.RegisterDataTemplate<ChangeDistanceDialog, ChangeDistanceDialogViewModel>();
        register.RegisterDataTemplate<ChangeThermalParametersDialog, ChangeThermalParametersViewModel>();

        register.RegisterDataTemplate<DataExportOptionsDialog, DataExportOptionsDialogViewModel>();
        register.RegisterDataTemplate<ImportProbesOfflineDialog, ImportProbesOfflineDialogViewModel>();
        register.RegisterDataTemplate<ImportProbesRealtimeDialog, ImportProbesRealtimeDialogViewModel>();
        // The first type argument is the view and the second is the type it is paired with; their
        // names need not match, as with RenameRecordDialogVm here and NewCustomValueDialog below.
        register.RegisterDataTemplate<RenameRecordDialog, RenameRecordDialogVm>();
        register.RegisterDataTemplate<SaveAsDialog, SaveAsDialogViewModel>();
        register.RegisterDataTemplate<TextEditDialog, TextEditDialogViewModel>();
        register.RegisterDataTemplate<CustomValuesEditor, CustomValuesEditorViewModel>();
        register.RegisterDataTemplate<CustomValueScriptDocumentEditor, CustomValueScriptDocumentViewModel>();
        register.RegisterDataTemplate<AiProbeDetectionControl, AiProbeDetectionViewModel>();
        register.RegisterDataTemplate<NewCustomValueDialog, GetCustomValueNameDialogViewModel>();
        register.RegisterDataTemplate<CorrespondenceFindingModeSelector, CorrespondenceFindingModeSelectorViewModel>();
        register.RegisterDataTemplate<ScaleValidationResultDialog, ScaleValidationResultDialogViewModel>();
    }
}
