/*
 * Canvas-based wizard step for defining camera poses in a 3D calibration. It exposes alignment
 * grids, correspondence-finder options and computed 3D calibrations. For a given pair index it
 * returns the detected extreme point pairs, and it also returns the stereo estimates in use. It
 * accepts zoom changes and raises ZoomExtents.
 */
using System;
using MideNia.Common.Options;
using System.Collections.Generic;
using System.ComponentModel;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Canvas;
using MideNia.Common.Wizard;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Calibration.Stereo3D;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ICalibCameraPoseDefinitionVm : IImageCanvasViewModel, INotifyPropertyChanged, IWizardStepVm
{
    IReadOnlyList<Rectangle2I> AlignmentGrids { get; set; }
    CorrespondenceFinderOptions CorrespondenceFinderOptions { get; }
    IReadOnlyList<IComputedCalibration3D> ComputedCalibrations { get; }
    (ImagePointPairPx firstCameraCenter, ImagePointPairPx secondCameraCenter) GetDetectedExtremePoints(int pairIndex);
    IReadOnlyList<IStereoEstimates> GetUsedStereoEstimates();
    void SetCameraZoom(double zoomValue);
    event EventHandler ZoomExtents;
}
