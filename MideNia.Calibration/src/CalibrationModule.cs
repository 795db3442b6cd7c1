/*
 * Wires the calibration module into the application in two ways. When Prism initializes the
 * module, OnInitialized resolves the resource dictionary register and pairs each calibration view
 * type with the view model type it renders, as data templates. Separately,
 * CalibrationModuleRegistry fills the shared MainContentNames keys, registers pages, wizards and
 * wizard steps as named object instances, and then scans this assembly for convention-based
 * interface pairs. RegisterTypes adds nothing to Prism's container, so the type registrations
 * shown here all go through the StructureMap registry.
 */
using Prism.Ioc;
using Prism.Modularity;
using StructureMap;
using StructureMap.Pipeline;
using Privenex.Infrastructure;
using MideNia.Calibration.Views.Steps;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Calibration.Views;
using MideNia.Calibration.ViewModels;
using Utils.Wpf.Common.Generic;

namespace MideNia.Calibration
{
    public class CalibrationModule : IModule
    {
        /// <summary>
        /// Registers nothing with Prism's container; the registrations for this module's pages,
        /// wizards and steps are made in CalibrationModuleRegistry.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        /// <summary>
        /// Runs after module registration, so the register can be resolved from the container here;
        /// each RegisterDataTemplate&lt;TView, TViewModel&gt; call pairs a view type with a view
        /// model type as a data template.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            var resourceDictionaryRegister = containerProvider.Resolve<IResourceDictionaryRegister>();
            resourceDictionaryRegister.RegisterDataTemplate<CalibrationsOverview, CalibrationsOverviewVm>();
            resourceDictionaryRegister.RegisterDataTemplate<CameraModelsOverview, CameraModelsOverviewVm>();

            resourceDictionaryRegister.RegisterDataTemplate<CalibScaleAndOrientationDefinition, CalibScaleAndOrientationDefinitionVmLegacy>();
            resourceDictionaryRegister.RegisterDataTemplate<CalibPerspectiveDefinition, CalibPerspectiveDefinitionVmLegacy>();

            resourceDictionaryRegister.RegisterDataTemplate<StereoPoseCalibrationGridSingleStrategy, StereoPoseCalibrationGridSingleStrategyVm>();
            resourceDictionaryRegister.RegisterDataTemplate<StereoPoseCalibrationGridMultiStrategy, StereoPoseCalibrationGridMultiStrategyVm>();
            resourceDictionaryRegister.RegisterDataTemplate<StereoPoseMatchingPointsStrategy, StereoPoseMatchingPointsStrategyVm>();
            
            resourceDictionaryRegister.RegisterDataTemplate<StereoCoordinateSystemGridStrategy, StereoCoordinateSystemGridStrategyVm>();
            resourceDictionaryRegister.RegisterDataTemplate<StereoCoordinateSystemManualStrategy, StereoCoordinateSystemManualStrategyVm>();

            resourceDictionaryRegister.RegisterDataTemplate<ChangeScaleCompensationDialog, ChangeScaleCompensationDialogViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<MergeCalibrationDialog, MergeCalibrationsDialogViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<PhysicalLengthPanel, PhysicalLengthViewModel>();

            resourceDictionaryRegister.RegisterDataTemplate<RenameCameraModelDialog, RenameCameraModelDialogVm>();
            resourceDictionaryRegister.RegisterDataTemplate<SaveDetailCameraAlignmentCalibrationDialog, SaveDetailCameraAlignmentCalibrationDialogVm>();
            resourceDictionaryRegister.RegisterDataTemplate<CreateNewCalibrationNameDialog, CreateNewCalibrationNameDialogViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<CreateNewCameraModelNameDialog, CreateNewCameraModelNameDialogViewModel>();
            
            // CameraModelSelector is registered twice, once per view model type, so the same view
            // is used whether the bound object is a CameraModelSelectorViewModel or a
            // CameraModelOfflineSelectorViewModel.
            resourceDictionaryRegister.RegisterDataTemplate<CameraModelSelector, CameraModelSelectorViewModel>();
            resourceDictionaryRegister.RegisterDataTemplate<CameraModelSelector, CameraModelOfflineSelectorViewModel>();
        }
    }

    /// <summary>
    /// StructureMap registry whose constructor performs all registrations, in order, when the
    /// registry is built into a container.
    /// </summary>
    public class CalibrationModuleRegistry : Registry
    {
        public CalibrationModuleRegistry()
        {
            // Each name is written into the static MainContentNames property before the Named call
            // reads it, so the key other code looks up and the instance name are the same string;
            // moving the assignment below the registration would register under whatever value the
            // property held before.
            MainContentNames.CalibrationMainPage = "CalibrationMainPage";
            // Registered as object rather than under an interface, so a page is reached only by
            // resolving object with this instance name.
            For<object>().Use<CalibrationMainPage>().Named(MainContentNames.CalibrationMainPage);

            MainContentNames.CreateNewOrModify2dCalibPage = "MonoCalibrationWizard";
            For<object>().Use<MonoCalibrationWizard>().Named(MainContentNames.CreateNewOrModify2dCalibPage);

            MainContentNames.CreateNewOrModify3dCalibPage = "StereoCalibrationWizard";
            For<object>().Use<StereoCalibrationWizard>().Named(MainContentNames.CreateNewOrModify3dCalibPage);

            MainContentNames.CameraModelWizard = "CameraModelWizard";
            For<object>().Use<CameraModelWizard>().Named(MainContentNames.CameraModelWizard);

            MainContentNames.CameraModelFromImageFilesWizard = "CameraModelFromImageFilesWizard";
            For<object>().Use<CameraModelFromImageFilesWizard>().Named(MainContentNames.CameraModelFromImageFilesWizard);

            MainContentNames.CameraModelFromParametersWizard = "CameraModelFromParametersWizard";
            For<object>().Use<CameraModelFromParametersWizard>().Named(MainContentNames.CameraModelFromParametersWizard);

            MainContentNames.CalibrationBarCheckPage = "CalibrationBarCheckPage";
            For<object>().Use<CalibrationBarCheckPage>().Named(MainContentNames.CalibrationBarCheckPage);

            MainContentNames.CylinderDetectionPage = "CylinderDetectionPage";
            For<object>().Use<CylinderDetectionPage>().Named(MainContentNames.CylinderDetectionPage);

            MainContentNames.DetailCameraAlignmentPage = "DetailCameraAlignmentPage";
            For<object>().Use<DetailCameraAlignmentPage>().Named(MainContentNames.DetailCameraAlignmentPage);
            // StructureMap's default convention only pairs an interface with the class of the same
            // name minus the leading I, so this pairing with a differently named class has to be
            // stated explicitly.
            For<IDetailCameraAlignmentModeViewModel>().Use<DetailCameraAutoAlignmentViewModel>();


            // Steps are named object registrations as well; each is resolved by passing this exact
            // string as the instance name, so renaming a class does not change its key.
            For<object>().Use<SingleCameraSelectionStep>().Named("SingleCameraSelectionStep");
            For<object>().Use<CameraModelStep>().Named("CameraModelStep");
            For<object>().Use<CameraModelFromImageFilesStep>().Named("CameraModelFromImageFilesStep");
            For<object>().Use<CameraModelFromParametersStep>().Named("CameraModelFromParametersStep");

            For<object>().Use<MonoCameraSelectionStep>().Named("MonoCameraSelectionStep");
            For<object>().Use<MonoCoordinateSystemStrategySelectionStep>().Named("MonoCoordinateSystemStrategySelectionStep");            
            For<object>().Use<MonoCoordinateSystemStep>().Named("MonoCoordinateSystemStep");            

            For<object>().Use<StereoCameraSelectionStep>().Named("StereoCameraSelectionStep");
            For<object>().Use<StereoPoseStrategySelectionStep>().Named("StereoPoseStrategySelectionStep");
            For<object>().Use<StereoPoseStep>().Named("StereoPoseStep");
            For<object>().Use<StereoCoordinateSystemStrategySelectionStep>().Named("StereoCoordinateSystemStrategySelectionStep");
            For<object>().Use<StereoCoordinateSystemStep>().Named("StereoCoordinateSystemStep");

            // Steps of the standard and composite 3D wizards, under the names their step lists give.
            For<object>().Use<Calib3dStandardConfigurationStep>().Named("Calib3dStandardConfigurationStep");
            For<object>().Use<Calib3dCompositeConfigurationStep>().Named("Calib3dCompositeConfigurationStep");
            For<object>().Use<Calib3dCameraModelDefinitionStep>().Named("Calib3dCameraModelDefinitionStep");
            For<object>().Use<Calib3dStandardDefinitionStep>().Named("Calib3dStandardDefinitionStep");
            For<object>().Use<Calib3dCameraPoseDefinitionStep>().Named("Calib3dCameraPoseDefinitionStep");
            For<object>().Use<Calib3dAdjustmentMethodStep>().Named("Calib3dAdjustmentMethodStep");
            For<object>().Use<Calib3dAdjustmentStep>().Named("Calib3dAdjustmentStep");
            For<object>().Use<Calib3dCompositeAdjustmentStep>().Named("Calib3dCompositeAdjustmentStep");

            // Scans this assembly and applies the default convention, registering each interface
            // IName with its class Name where both exist.
            Scan(scanner =>
            {
                scanner.TheCallingAssembly();
                scanner.WithDefaultConventions();
            });
        }
    }
}
