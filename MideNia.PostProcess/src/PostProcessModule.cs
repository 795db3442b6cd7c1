/*
 * Wires the post-process screens into the application: a Prism module registers view and
 * view-model pairs as data templates once the container is ready, and a StructureMap registry
 * binds each page and wizard step as a named object. The registry first publishes page names into
 * MainContentNames and then uses those same values as registration keys, so a lookup by a
 * MainContentNames value resolves the matching page.
 */
using MideNia.Common.Dialogs.ViewModels;
using MideNia.Common.Dialogs.Views;
using MideNia.PostProcess.Dialogs;
using MideNia.PostProcess.ViewModels;
using MideNia.PostProcess.ViewModels.Steps;
using MideNia.PostProcess.Views;
using MideNia.PostProcess.Views.Steps;
using Privenex.Infrastructure;
using Prism.Ioc;
using Prism.Modularity;
using StructureMap;
using Utils.Wpf.Common.Generic;

namespace MideNia.PostProcess
{
    public class PostProcessModule : IModule
    {
        /// <summary>
        /// Left empty because all type bindings are made in PostProcessModuleRegistry below.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Resolving is only possible once the container is built, which is why template
            // registration happens here and not in RegisterTypes.
            IResourceDictionaryRegister register = containerProvider.Resolve<IResourceDictionaryRegister>();
            // Each call pairs the first type argument, a view, with the second, its view model.
            register.RegisterDataTemplate<OfflineCalibGridDefinition, OfflineCalibGridDefinitionVmLegacy>();
            register.RegisterDataTemplate<OfflineCalib3dStatisticsDialog, OfflineCalib3dStatisticsDialogVmLegacy>();
            register.RegisterDataTemplate<PostProcessVideoExportOptionsDialog, PostProcessVideoExportOptionsDialogViewModel>();
            register.RegisterDataTemplate<RenameResultsDialog, RenameResultsDialogVm>();
            register.RegisterDataTemplate<TrimDataDialog, TrimDataDialogViewModel>();
        }
    }

    public class PostProcessModuleRegistry : Registry {
        public PostProcessModuleRegistry() {
            // These assignments must come before the For calls below, which read the same
            // properties as names; moved after them, pages would be registered under whatever
            // values the properties held before.
            MainContentNames.PostProcessEntryPage = nameof(PostProcessEntryPage);
            MainContentNames.PostProcessEvaluationPage = nameof(PostProcessEvaluationPage);
            MainContentNames.CreateOfflineMethod2dWizard = nameof(OfflineMethod2dWizardPage);
            MainContentNames.CreateOfflineMethod3dWizard = nameof(OfflineMethod3dWizardPage);

            MainContentNames.ModifyOffline3dCalibrationWizard = nameof(ModifyOffline3dCalibrationWizard);
            MainContentNames.ModifyOffline3dCoordinateSystemPage = nameof(ModifyOffline3dCoordinateSystemPage);
            MainContentNames.AddRecordPage = nameof(AddRecordPage);

            // Every page shares the object plugin type, so the name alone tells the registrations
            // apart.
            For<object>().Use<PostProcessEntryPage>().Named(MainContentNames.PostProcessEntryPage);
            For<object>().Use<PostProcessEvaluationPage>().Named(MainContentNames.PostProcessEvaluationPage);
            For<object>().Use<OfflineMethod2dWizardPage>().Named(MainContentNames.CreateOfflineMethod2dWizard);
            For<object>().Use<OfflineMethod3dWizardPage>().Named(MainContentNames.CreateOfflineMethod3dWizard);

            For<object>().Use<ModifyOffline3dCalibrationWizard>().Named(MainContentNames.ModifyOffline3dCalibrationWizard);
            For<object>().Use<ModifyOffline3dCoordinateSystemPage>().Named(MainContentNames.ModifyOffline3dCoordinateSystemPage);
            For<object>().Use<AddRecordPage>().Named(MainContentNames.AddRecordPage);

            // Wizard steps are keyed by their own class name via nameof, not through
            // MainContentNames.
            For<object>().Use<OfflineMethodConfigurationStep>().Named(nameof(OfflineMethodConfigurationStep));
            For<object>().Use<OfflineMethodCalibDefinitionStep>().Named(nameof(OfflineMethodCalibDefinitionStep));
            For<object>().Use<ModifyStereoPoseOfflineStep>().Named(nameof(ModifyStereoPoseOfflineStep));
            For<object>().Use<ModifyCoordinateSystemOfflineStep>().Named(nameof(ModifyCoordinateSystemOfflineStep));
            For<object>().Use<MethodRecalibrationCameraPoseStep>().Named(nameof(MethodRecalibrationCameraPoseStep));
            For<object>().Use<MethodRecalibrationAdjustmentStep>().Named(nameof(MethodRecalibrationAdjustmentStep));

            // With default conventions, an interface such as IAddRecordPageVm is bound to the
            // class in this assembly whose name drops the leading I, if such a class exists.
            Scan(scanner => {
                scanner.TheCallingAssembly();
                scanner.WithDefaultConventions();
            });
        }
    }
}
