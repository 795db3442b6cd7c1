/*
 * Supplies a 3D panel view model that shows no measured data. It passes every layout service and
 * helper to the base class unchanged, and each override either does nothing or returns an empty
 * result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Infrastructure;
using HelixToolkit.Wpf;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;
using MediatR;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.ProbeServices;

namespace MideNia.Common.Graph3D.ViewModels
{
    /// <summary>
    /// UsedImplicitly tells JetBrains code analysis that the class is used without a visible
    /// reference, so it is not reported as unused.
    /// </summary>
    [UsedImplicitly]
    internal class DesignGraph3dPanelViewModel : Graph3dPanelViewModelBase
    {
        public DesignGraph3dPanelViewModel(IDialogService              dialogService,
                                           IMediator                   mediator,
                                           IUiUpdateTimer              uiTimer,
                                           IExtremeLineLayoutService   extremeLineLs,
                                           IRodLineLayoutService       rodLineLs,
                                           ICrackProbeLayoutService    crackProbeLs,
                                           ITorsionLineLayoutService torsionLineLs,
                                           IRosetteProbeLayoutService rosetteProbeLs) : base(dialogService,
            mediator,
            uiTimer,
            extremeLineLs,
            rodLineLs,
            crackProbeLs,
            torsionLineLs,
            rosetteProbeLs)
        {
        }

        /// <summary>
        /// The class holds no state of its own, so deactivation completes at once.
        /// </summary>
        public override Task OnDeactivateAsync() { return Task.CompletedTask; }

        /// <summary>
        /// Measurement notifications are dropped here, so incoming measurements never change this
        /// panel.
        /// </summary>
        protected override Task OnMeasurementNotificationAsync(MeasurementNotification ntx)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns an empty list rather than null, so callers that iterate the sizes simply get
        /// zero entries.
        /// </summary>
        protected override Task<IReadOnlyList<Size2I>> GetImageAoISizes()
        {
            return Task.FromResult((IReadOnlyList<Size2I>)Array.Empty<Size2I>());
        }

        /// <summary>
        /// This refresh hook and the next one return completed tasks and update nothing.
        /// </summary>
        protected override Task RefreshMeasuredModels()
        {
            return Task.CompletedTask;
        }

        protected override Task RefreshCurrentModels()
        {
            return Task.CompletedTask;
        }
    }
}
