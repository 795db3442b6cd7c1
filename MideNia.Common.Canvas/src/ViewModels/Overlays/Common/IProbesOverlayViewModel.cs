/*
 * Common contract for the overlays of each probe kind. Each overlay reports its ProbeTypeDto and
 * receives its services and detection options through settable properties: dialogs, licensing,
 * probe info, coordinate mapping and shape detection. It adds a probe at a camera pixel position,
 * copies a probe, and removes one probe or all of them. The ProbeAdded, ProbeRemoved and
 * ProbeVisualPropertyChanged events tell listeners about changes.
 */
using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using GalriNor.Types.Calibration;
using Sentinel.Licensing;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Common.Overlays.Elements.ViewModels;

namespace MideNia.Common.Canvas.ViewModels.Overlays.Common
{
    /// <summary>
    /// Common base interface for all probe type overlay view models.
    /// </summary>
    public interface IProbesOverlayViewModel
    {
        ProbeTypeDto Type { get; }

        IDialogService DialogService { get; set; }

        ILicenseManager LicenseManager { get; set; }

        IProbeInfoProvider ProbeInfoProvider { get; set; }

        IDisplayCoordinatesMapper CoordinatesMapper { get; set; }

        IShapeDetectionService ShapeDetector { get; set; }

        bool IsApiDeviceRunning { get; set; }

        CirclePairDetectionOptionsDto CirclePairDetectionOptionsDto { get; set; }

        SpecimenAiDetectionOptionsDto SpecimenAiDetectionOptionsDto { get; set; }

        IEnumerable<IProbeViewModel> GetGenericProbes();

        /// <summary>
        /// The bool result lets callers tell whether a probe was actually added at this position.
        /// </summary>
        bool TryAddProbe(CameraPointPx position);

        IProbeViewModel CopyProbe(IMarkerViewModel vm);

        void RemoveProbe(IMarkerViewModel vm);

        void RemoveAllProbes();

        event EventHandler ProbeVisualPropertyChanged;

        event EventHandler<ProbeAddedEventArgs> ProbeAdded;

        event EventHandler<ProbeRemovedEventArgs> ProbeRemoved;
    }
}
