using System;
using System.Linq;
using Privenex.Application.Requests.Methods.Queries;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Infrastructure;
using MideNia.Common.Graph3D.ViewModels;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MediatR;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.ProbeServices;

namespace MideNia.Measurement.ViewModels
{
	/// <summary>
	/// View model for panning and zooming capable canvas control in measurement module.
	/// </summary>
	public class Graph3dPanelViewModel : Graph3dPanelViewModelBase, IGraph3dPanelViewModel
	{
		#region Properties
		private bool _isReadOnly;

		/// <inheritdoc />
		public bool IsReadOnly
		{
			get => _isReadOnly;
			set
			{
				// Assigning the same value raises no change notification.
				if (_isReadOnly == value)
					return;

				_isReadOnly = value;
				OnPropertyChanged(nameof(IsReadOnly));
			}
		}
		#endregion

		#region Constructors		
		/// <inheritdoc />
		public Graph3dPanelViewModel(IDialogService dialogService, IMediator mediator, IUiUpdateTimer uiTimer,
			IExtremeLineLayoutService extremeLineLs, IRodLineLayoutService rodLineLs, ICrackProbeLayoutService crackProbeLs,
			ITorsionLineLayoutService torsionLineLs, IRosetteProbeLayoutService rosetteProbeLs)
			: base(dialogService, mediator, uiTimer, extremeLineLs, rodLineLs, crackProbeLs, torsionLineLs, rosetteProbeLs)
		{ }
		#endregion
		#region Event Handlers
		/// <inheritdoc />
		protected override async Task OnMeasurementNotificationAsync(MeasurementNotification measurement)
		{
			await base.OnMeasurementNotificationAsync(measurement).ConfigureAwait(true);

			// Reference probes are refreshed only when an activated panel receives a stopped
			// measurement; running updates are left to the base handler.
			if (!IsActivated)
				return;
			if (!measurement.IsStopped)
				return;

			// The pending flag is the only trace of this refresh, since nothing is fetched while
			// suspended.
			if (IsSuspended)
			{
				// Need to refresh once we are unsuspended.
				IsRefreshPendingWhileSuspended = true;
				return;
			}

			await UpdateReferenceProbes().ConfigureAwait(true);			
		}
		#endregion

		#region Methods
		/// <inheritdoc />
		public override async Task OnActivateAsync()
		{
			// Subscriptions run in finally so that the panel still listens for reference changes
			// even if base activation or the first refresh throws.
			try
			{
				await base.OnActivateAsync().ConfigureAwait(true);

				// With no probes loaded there is nothing to refresh yet.
				if (Probes.Count > 0)
					await UpdateReferenceProbes().ConfigureAwait(true);
			}
			finally
			{
				// Dozens of reference probe notifications may arrive while the method is not active.
				// We cannot update it as we don't know if reference frames have been also tampered with.
				// Instead, we need to catch the event when the method is selected again.
				// Panel providing elevation and similar measurements may be updated both in active / inactive method.
				EventNotifier.SubscribeUi<ReferenceProbesAddedOrRemovedNotification>(OnReferenceProbesAddedOrRemoved);
				EventNotifier.SubscribeUi<ReferenceProbesChangedNotification>(OnReferenceProbesChanged);
				EventNotifier.SubscribeUi<ReferenceProbesImportedNotification>(OnReferenceProbesImported);
			}
		}

		/// <inheritdoc />
		public override Task OnDeactivateAsync()
		{
			// Unsubscribing mirrors OnActivateAsync so an inactive method ignores reference
			// notifications until it is selected again.
			EventNotifier.Unsubscribe<ReferenceProbesAddedOrRemovedNotification>(OnReferenceProbesAddedOrRemoved);
			EventNotifier.Unsubscribe<ReferenceProbesChangedNotification>(OnReferenceProbesChanged);
			EventNotifier.Unsubscribe<ReferenceProbesImportedNotification>(OnReferenceProbesImported);

			base.OnDeactivateAsync();
			return Task.CompletedTask;
		}

		/// <inheritdoc />
		protected override async Task<System.Collections.Generic.IReadOnlyList<GalriNor.Types.Geometry.Size2I>> GetImageAoISizes()
		{
			// Does not need to be synchronized as every task has its own view model instance.
			System.Collections.Generic.IReadOnlyList<GalriNor.Types.Geometry.Size2I> sizes;
			// 3D mode needs the stereo accessor, while 2D mode asks the mediator for all camera
			// AoIs.
			if (Is3D)
			{
				if (StereoCameraAccessor == null)
					throw new InvalidOperationException("Logic error - stereo camera accessor must be assigned.");

				// We want just AoIs of primary cameras (every second camera). Those are those who are passed to a manager.
				var ids = StereoCameraAccessor.GetCameraIds(true);
				sizes = StereoCameraAccessor.GetCameraIndices(ids)
					.Select(i => StereoCameraAccessor.GetImageAoI(i))
					.Select(aoi => aoi.Size)
					.ToList();
			}
			else
			{
				var res = await Mediator.Send(new GetCameraAoIs()).ConfigureAwait(true);
				sizes = res.Select(aoi => aoi.Size).ToArray();
			}

			return sizes;
		}
		#endregion

		#region Methods - Update Views
		/// <inheritdoc />
		protected override async Task RefreshMeasuredModels()
		{
			// Without a stereo accessor an empty id list is sent.
			var ids = StereoCameraAccessor?.GetCameraIds(true).ToArray() ?? Array.Empty<string>();
			// The image batch is disposed when this method returns, and a null result leaves
			// images null for UpdateTextures.
			using var cameraImages = await Mediator.Send(new GetLastCameraImages(true, ids)).ConfigureAwait(true);

			var images = cameraImages?.Select(img => img.Image).ToArray();
			UpdateTextures(images);

			if (IsMeasurementRunning)
			{
				var lastTracked = await Mediator.Send(new GetLastComputedProbes(MethodId, true)).ConfigureAwait(true);
				// The measurement may have stopped during the await, so the flag is checked again
				// before writing tracked positions.
				if (lastTracked != null && IsMeasurementRunning)
					UpdateTrackedPositions(lastTracked);
			}
		}

		/// <inheritdoc />
		protected override async Task RefreshCurrentModels()
		{
			// A running measurement shows live data, and otherwise the panel shows stored
			// reference positions.
			if (IsMeasurementRunning)
				await RefreshMeasuredModels().ConfigureAwait(true);
			else
				await UpdateReferenceProbes().ConfigureAwait(true);
		}
		#endregion

		#region Methods - Event Handlers
		private void OnReferenceProbesAddedOrRemoved(ReferenceProbesAddedOrRemovedNotification ntx)
		{
			if (!IsActivated)
				return;
			// Notifications for another method are logged and dropped rather than applied to this
			// panel.
			if (MethodId != ntx.MethodId)
			{
				Log.Warn($"Cannot update reference probes in method '{ntx.MethodId}' because this method is not currently open.");
				return;
			}

			// This is fire-and-forget; failures are logged and shown through the dialog service
			// instead of reaching the notifier.
			OnReferenceProbesAddedOrRemovedAsync().WithLogger(Log, DialogService);
		}

		private async Task OnReferenceProbesAddedOrRemovedAsync()
		{
			var referenceProbes = await Mediator.Send(new GetMethodReferenceProbes(MethodId)).ConfigureAwait(true);
			// Only the count is compared, so a swap that keeps the count the same is treated as
			// unchanged and falls through to updating the existing models.
			bool isContentSame = referenceProbes.GetAll().Count() == Probes.Count;

			if (!isContentSame)
			{
				// If they changed, we need to reload all and that will also update tracked probes.
				// Otherwise we wouldn't know which of the old were removed and which new were added.
				ClearModels();
				await SetReferenceModels(referenceProbes).ConfigureAwait(true);
			}

			// The fetched probes are passed on to avoid a second query.
			await UpdateReferenceProbes(referenceProbes).ConfigureAwait(true);
		}

		/// <summary>
		/// Event handler of <see cref="ReferenceProbesChangedNotification"/>.
		/// </summary>
		/// <param name="ntx">The notification.</param>
		private void OnReferenceProbesChanged(ReferenceProbesChangedNotification ntx)
		{
			if (!IsActivated)
				return;
			if (MethodId != ntx.MethodId)
			{
				Log.Warn($"Cannot update reference probes in method '{ntx.MethodId}' because this method is not currently open.");
				return;
			}

			// Changed references may move the scene, so the camera is reset on the next update.
			IsCameraResetRequired = true;
			UpdateReferenceProbes().WithLogger(Log, DialogService);
		}

		/// <summary>
		/// Event handler of <see cref="ReferenceProbesImportedNotification"/>.
		/// </summary>
		/// <param name="ntx">The notification.</param>
		private void OnReferenceProbesImported(ReferenceProbesImportedNotification ntx)
		{
			if (!IsActivated)
				return;
			if (MethodId != ntx.MethodId)
			{
				Log.Warn($"Cannot update reference probes in method '{ntx.MethodId}' because this method is not currently open.");
				return;
			}

			OnReferenceProbesImportedAsync().WithLogger(Log, DialogService);
		}

		/// <summary>
		/// Imports always rebuild all models without comparing counts, because the whole reference
		/// set may have been replaced.
		/// </summary>
		private async Task OnReferenceProbesImportedAsync()
		{
			var referenceProbes = await Mediator.Send(new GetMethodReferenceProbes(MethodId)).ConfigureAwait(true);

			// Reference probes completely changed, thus we need to replace everything.

			ClearModels();
			await SetReferenceModels(referenceProbes).ConfigureAwait(true);
		}
		#endregion
	}
}
