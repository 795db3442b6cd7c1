/*
 * Holds the state shared by the steps of the method recalibration wizard: the pose and adjustment
 * step view models, suppression flags, a navigation lock and the navigation parameters. Every
 * other value, from method and record names to AoIs, stereo estimates and the coordinate-system
 * flag, is read from the recalibration parameters inside NavigationParameters on each access.
 * Reading any of those values before NavigationParameters is set throws ArgumentNullException.
 * CleanupSteps releases whichever step view models are assigned.
 */
using System;
using System.Collections.Generic;

using Prism.Regions;

using Nito.AsyncEx;

using GalriNor.Types;

using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Wizard;
using Privenex.WpfUtils;

using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
namespace MideNia.PostProcess.ViewModels
{
    public class SharedMethodRecalibrationWizardData : ISharedWizardData
    {
        /// <summary>
        /// One lock instance is created with each data object, and the property has no setter.
        /// </summary>
        public AsyncLock NavigationSequenceAsyncLock { get; } = new AsyncLock();

        public bool IsSynchronizationWarningSuppressed { get; set; }

        public bool IsCancelWizardDialogSuppressed { get; set; }

        /// <summary>
        /// These are null until assigned. MethodRecalibrationWizardPageVm requires the adjustment
        /// step, and the pose step unless the coordinate system is modified, before finishing.
        /// </summary>
        public ICalibCameraPoseDefinitionVm PoseDefinitionStep { get; set; }
        public ICalibCompositeAdjustmentVm AdjustmentStep { get; set; }
        
        public NavigationParameters NavigationParameters { get; set; }

        /// <summary>
        /// Nothing is cached here: each access calls GetRecalibrationWizardParameters again, so the
        /// value follows the parameters currently assigned.
        /// </summary>
        public string CalibrationName =>
            NavigationParameters is null ?
                throw new ArgumentNullException($"{nameof(RecalibrationWizardNavigationParameter)} are expected to be defined.") :
                NavigationParameters.GetRecalibrationWizardParameters().CalibrationId;

        public string MethodName =>
            NavigationParameters is null ?
                throw new ArgumentNullException($"{nameof(RecalibrationWizardNavigationParameter)} are expected to be defined.") :
                NavigationParameters.GetRecalibrationWizardParameters().MethodName;

        public string RecordName =>
            NavigationParameters is null ?
                throw new ArgumentNullException($"{nameof(RecalibrationWizardNavigationParameter)} are expected to be defined.") :
                NavigationParameters.GetRecalibrationWizardParameters().RecordName;

        public int FrameIndex =>
            NavigationParameters is null ?
                throw new ArgumentNullException($"{nameof(RecalibrationWizardNavigationParameter)} are expected to be defined.") :
                NavigationParameters.GetRecalibrationWizardParameters().FrameIndex;

        public IReadOnlyList<Rectangle2I> AoIs =>
            NavigationParameters is null ?
                throw new ArgumentNullException($"{nameof(RecalibrationWizardNavigationParameter)} are expected to be defined.") :
                NavigationParameters.GetRecalibrationWizardParameters().AoIs;

        public CorrespondenceFinderOptionsDto CorrespondenceFinderOptions =>
            NavigationParameters is null ?
                throw new ArgumentNullException($"{nameof(RecalibrationWizardNavigationParameter)} are expected to be defined.") :
                NavigationParameters.GetRecalibrationWizardParameters().CorrespondenceFinderOptions;

        public IReadOnlyList<IStereoEstimates> StereoEstimates =>
            NavigationParameters is null ?
                throw new ArgumentNullException($"{nameof(RecalibrationWizardNavigationParameter)} are expected to be defined.") :
                NavigationParameters.GetRecalibrationWizardParameters().StereoEstimates;

        public ImageCanvasRotationDto CameraRotation =>
            NavigationParameters is null ?
                throw new ArgumentNullException($"{nameof(RecalibrationWizardNavigationParameter)} are expected to be defined.") :
                NavigationParameters.GetRecalibrationWizardParameters().CameraRotation;

        /// <summary>
        /// This flag also decides the wizard's entry step and whether the pose step may be missing
        /// at finish.
        /// </summary>
        public bool IsModificationOfCoordinateSystem =>
            NavigationParameters is null ?
                throw new ArgumentNullException($"{nameof(RecalibrationWizardNavigationParameter)} are expected to be defined.") :
                NavigationParameters.GetRecalibrationWizardParameters().IsModificationOfCoordinateSystem;

        public void CleanupSteps()
        {
            // The null-conditional calls let cleanup run even when a step was never assigned.
            PoseDefinitionStep?.Cleanup();
            AdjustmentStep?.Cleanup();
        }
    }
}
