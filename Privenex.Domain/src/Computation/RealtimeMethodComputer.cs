using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Privenex.Domain.Cameras;
using Privenex.Domain.Computation.Transformers;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs;
using Privenex.Domain.Outputs.Exporters;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Probes.Services;
using GalriNor.Types.Grid;
using GalriNor.Common.Utils;
using GalriNor.Types.Utilities;
using CameraLibrary.Common.ImageSource;
using Utils.Logger;
using MoreLinq;
using Utils.Common;
using Privenex.Domain.Scripts;
using Privenex.Domain.Utilities;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Devices;

namespace Privenex.Domain.Computation
{
	/// <summary>
	/// Stores images coming asynchronously from the camera and periodically computes a method run in another thread asynchronously.
	/// </summary>
	internal sealed class RealtimeMethodComputer : MethodComputer, IRealtimeMethodComputer
	{
		/// <summary>
		/// Guards pause, stop and enqueue state against the camera callback thread.
		/// </summary>
		private readonly object _imageProcessingLock = new object();
		private readonly object _inputExporterLock = new object();
		private readonly object _trackedImagesLock = new object();
		private readonly Stopwatch _sw = new Stopwatch();
		/// <summary>
		/// Holds at most the last 30 computation times, which are averaged by
		/// GetRecentComputationTimeMs.
		/// </summary>
		private readonly LimitedQueue<double> _recentComputationTimesMs = new LimitedQueue<double>(LastFrameCount);
		private readonly IMultiImageSourceExt _multiImageSource;
		private readonly IValuesTransformer<ProbeValueId> _valuesTransformer;
		private readonly IValuesSender _outputValuesSender;
		private readonly IInputDataExporter _inputDataExporter;
		private readonly IMeasurementDataExporter _measurementDataExporter;
		private readonly IHeControllerDevice _heControllerDevice;
		private readonly bool _isInPlaybackMode;
		private readonly bool _isInTriggeredRecordingMode;
		private readonly LimitedActionQueue<RealtimeComputedData> _computationQueue;

		// Images tracked by the method. Owned by this class. May be disposed only if all usages are done.
		private DisposableList<CameraImageB> _trackedImages;

		private bool _isPaused;
		private Exception _errorException;
		private bool _wasAnyValueTriggered;
		private const int LastFrameCount = 30;

		public bool IsComputedQueueInUse => this._computationQueue.Count > 0;


		public event EventHandler ComputationQueueFull
		{
			add
			{
				this._computationQueue.QueueFull += value;
			}
			remove
			{
				this._computationQueue.QueueFull -= value;
			}
		}

		public event EventHandler ComputationQueueEmpty
		{
			add
			{
				this._computationQueue.QueueEmpty += value;
			}
			remove
			{
				this._computationQueue.QueueEmpty -= value;
			}
		}

		public RealtimeMethodComputer(
			IMultiImageSourceExt multiImageSource,
			RealtimeMethod method,
			Func<IInputValuesProvider> inputServiceFactory,
			ICustomValuesProvider customValuesProvider,
			ISpecimenAiDetector specimenAiDetector,
			IFixedDisplayCoordinatesMapperFactory fixedDisplayCoordinatesMapperFactory,
			IValuesTransformer<ProbeValueId> valuesTransformer,
			Func<IValuesSender> outputValuesSenderFactory,
			IComputedReferenceProbeFactory computedReferenceProbeFactory,
			ITrackedProbeFactory trackedProbeFactory,
			Func<IInputDataExporter> inputDataExporterFactory,
			Func<IMeasurementDataExporter> measurementExporterFactory,
			Func<IResultsExporter> binaryDataExporterFactory,
			IPositionsTrackerFactory positionsTackerFactory,
			IHeControllerDevice heControllerDevice,
			Action onStarted,
			Action onReferenceSet,
			Action<Exception> onStopped,
			int computationQueueLength,
			bool isInPlaybackMode,
			bool storeValuesHistory)
			:base(method, inputServiceFactory, binaryDataExporterFactory, positionsTackerFactory, computedReferenceProbeFactory, trackedProbeFactory, customValuesProvider, specimenAiDetector, fixedDisplayCoordinatesMapperFactory, onReferenceSet, onStopped, null, storeValuesHistory)
		{
			if (computationQueueLength < 1)
			{
				throw new ArgumentOutOfRangeException(nameof(computationQueueLength));
			}

			this._multiImageSource = multiImageSource ?? throw new ArgumentNullException(nameof(multiImageSource));
			this._valuesTransformer = valuesTransformer ?? throw new ArgumentNullException(nameof(valuesTransformer));
			this._heControllerDevice = heControllerDevice;
			this._isInPlaybackMode = isInPlaybackMode;
			this._isInTriggeredRecordingMode = method.MeasurementConfig.IsTriggeredRecordingModeEnabled;

			if (!Stopwatch.IsHighResolution)
			{
				Log.Info("System does not support high resolution StopWatch. 'GetRecentComputationTimeMs' will only have approx. 15ms resolution.");
			}

			try
			{
				this._outputValuesSender = outputValuesSenderFactory();
				this._inputDataExporter = inputDataExporterFactory();
				this._measurementDataExporter = measurementExporterFactory();
				// If any factory or the header write throws, the created sender and exporter are
				// disposed before rethrowing. The input exporter is not disposed here.
				this._measurementDataExporter.WriteHeader();
			}
			catch (Exception)
			{
				this._outputValuesSender?.Dispose();
				this._measurementDataExporter?.Dispose();
				throw;
			}

			this._computationQueue = new LimitedActionQueue<RealtimeComputedData>(
				$"{nameof(RealtimeComputedData)} [{method.Id}]",
				computationQueueLength,
				DiscardingStrategy.DropLast,
				this.ComputeDataBackgroundAction,
				FinalizeImages);

			// Start processing
			// Calling onStarted later would break logic because measurement events like device ready depend on this event.
			onStarted();

			// Subscribed last, so no image arrives before the queue and exporters exist.
			this._multiImageSource.NewImage += this.MultiImageSourceOnNewImage;
		}


		public void Pause()
		{
			lock (this._imageProcessingLock)
			{
				this._isPaused = true;
			}
		}

		public void Resume()
		{
			lock (this._imageProcessingLock)
			{
				this._isPaused = false;
			}
		}

		public override void RequestStop()
		{
			lock (this._imageProcessingLock)
			{
				if (this.StopRequested)
				{
					return;
				}

				base.RequestStop();
				this.StopRequested = true;
			}

			// Runs outside the lock. The finalize callback disposes the computer after queued
			// items drain.
			this._computationQueue.RequestFinalize(this.OnComputationQueueFinalized);
		}

		public DisposableList<CameraImageB> GetLastImages(int[] cameraIndexes)
		{
			// ReSharper disable once InconsistentlySynchronizedField
			lock (this._trackedImagesLock)
			{
				if (this._trackedImages == null)
				{
					return null;
				}

				// With an empty index array all tracked images are returned. Callers own the
				// retained copies and must dispose them.
				return (cameraIndexes.Length > 0
							? cameraIndexes.Select(index => this._trackedImages[index].Retain())
							: this._trackedImages.Select(img => img.Retain()))
					.ToDisposableList();
			}
		}

		public double GetRecentComputationTimeMs()
		{
			lock (this._imageProcessingLock)
			{
				return this._recentComputationTimesMs.Count > 0 ? this._recentComputationTimesMs.Average() : 0.0;
			}
		}

		public void ToggleTare(ProbeValueId valueId)
		{
			this._valuesTransformer.ToggleTare(valueId);
		}

		private void OnComputationQueueFinalized()
		{
			lock (this._inputExporterLock)
			{
				if (!String.IsNullOrEmpty(this._inputDataExporter.InputDataFilePath))
				{
					this._inputDataExporter.SaveAll();
					this.BinaryDataExporter.CopyFileToExportDirectory(this._inputDataExporter.InputDataFilePath);
					Log.Info($"Written input data for '{this._inputDataExporter.InputDataFilePath}'.");
				}
			}

			// Restores the idle state here, on the thread that runs the finalize callback.
			ThreadExecutionStateHelper.RestoreIdleStatesForCallingThread();
			this.DisposeInternal(this._errorException);
		}

		private void MultiImageSourceOnNewImage(object sender, MultiCameraImageEventArgs args)
		{
			lock (this._imageProcessingLock)
			{
				// Ignore images while paused, after stop was requested or from the other playback mode.
				if (this._isPaused || this.StopRequested || args.IsPlayback != this._isInPlaybackMode)
				{
					return;
				}

				try
				{
					// Get values in an image acquisition thread to make WaitForAll work.
					var inputValues = new Dictionary<ProbeValueId, ComputedValue>();

					// Synchronize with main UI thread that may be blocked in WaitForAll method queueing DeviceValuesAcquired
					// and this method is waiting for ImageCache.Add -> not allowing main thread to continue.
					lock (this.ValuesLock)
					{
						this.InputValuesProvider.UpdateLastValues(args.GroupId, inputValues);
					}

					lock (this._inputExporterLock)
					{
						this._inputDataExporter.AddData(args.GroupId, args.GroupRelativeTimeStampSec, inputValues);
					}

					var data = new RealtimeComputedData(args.Images, inputValues, args.GroupId, args.GroupAbsoluteTimeStampSec, args.GroupRelativeTimeStampSec);
					// Failing to enqueue means finalize already ran, which the stop check above
					// should prevent, so it is treated as an error and stops the computation.
					if (!this._computationQueue.TryEnqueue(data))
					{
						// Queue is not accepting new images: _computationQueue.RequestFinalize was already called.
						// Or the logic error has happened.
						throw new InvalidOperationException($"Logic error - the notification should always be queued.");
					}
				}
				catch (Exception ex)
				{
					this._errorException = ex;
					this.RequestStop();
				}
			}
		}

		private void ComputeDataBackgroundAction(RealtimeComputedData data)
		{
			// Items still queued after stop are skipped. FinalizeImages still disposes them.
			if (this.StopRequested)
			{
				// The user has requested stop -> no more action queued.
				return;
			}
			if (this.PositionsTracker == null)
			{
				throw new InvalidOperationException("Tracker is not used.");
			}

			// Value id -> Value computed in data.
			foreach (var value in data.InputValues)
			{
				// Input values collected at acquisition are merged into the running set, so a
				// value missing from this frame keeps its last value.
				this.InputValues[value.Key] = value.Value;
			}

			this._sw.Restart();

			try
			{
				bool isFirstRun = this.TrackedProbes == null;
				if (isFirstRun)
				{
					ThreadExecutionStateHelper.DisableSystemIdleStatesForCallingThread();

					var images = data.Images;
					DisposableList<CameraImageB> balancedImages = null;
					if (this.BalancedReferenceComputer != null)
					{
						// Wait for more images.
						this.BalancedReferenceComputer.AddImages(images);
						if (!this.BalancedReferenceComputer.IsReadyToCompute)
						{
							// Wait for another image.
							return;
						}
						else
						{
							// Compute biggest balanced area image.
							balancedImages = this.BalancedReferenceComputer.ComputeBalancedReference();
						}
					}

					// Setup reference using either balanced images or original ones.
					images = balancedImages ?? images;
					this.SetReference(images);

					// Note: Tracked probes have reference already set and need to compute tracked positions prior to the PointProbe creation.
					this.TrackedProbes = this.CreateTrackedProbes(true);

					// Release balanced images. Any other code has a chance to retain them.
					balancedImages?.Dispose();
				}
				else
				{
					// Track specimen
					this.PositionsTracker.Track(data.Images, this.TrackedPositions);
				}

				lock (this.TrackedProbesLock)
				{
					this.TrackedProbesTimeStampSeconds = data.RelativeTimeStampSec;

					// Update previous history in tracked probes.
					foreach (TrackedProbe tp in this.TrackedProbes)
					{
						// Only probes that need history get a deep copy of their pre-update state
						// as Previous.
						if (tp.RequiredComputationHistoryLength > 0)
						{
							UpdateTrackedHistory(tp, tp.CreateDeepCopy());
						}
					}

					// Update tracked probes according to the result from the tracker.
					var anchorPointCameraPtsPx = (this.PositionsTracker as PositionsTracker2D)?.AnchorPointCameraPtsPx;
					UpdateTrackedProbes(data.RelativeTimeStampSec, this.TrackedPositions, this.TrackedProbes, anchorPointCameraPtsPx, false);
				}

				lock (this._trackedImagesLock)
				{
					// Previous images are released and the current ones retained, so GetLastImages
					// always returns the frame the probes match.
					this._trackedImages?.Dispose();
					this._trackedImages = data.Images.Select(img => img.Retain()).ToDisposableList();
				}

				lock (this.ValuesLock)
				{
					this.TrackedValuesTimeStampSeconds = data.RelativeTimeStampSec;

					// Evaluate custom values (execute scripts)
					this.CustomValuesProvider.Evaluate(data.RelativeTimeStampSec, this.TrackedProbes, data.Images, this.InputValues, this.CustomValues);

					UpdateComputedValues(
						data.FrameId,
						data.AbsoluteTimeStampSec,
						data.RelativeTimeStampSec,
						this.InputValues,
						this.CustomValues,
						this.TrackedProbes,
						this.ComputedValues,
						this.ExtendedValues,
						this.SpectrumValues
					);

					// The transformer, for example tare, runs after values are computed and before
					// they are stored, sent or exported.
					this._valuesTransformer.Transform(data.RelativeTimeStampSec, this.ComputedValues);
					this.StoreComputedValuesInHistory(data.RelativeTimeStampSec);
				}

				// Send distance between point centers to device if the distance is tracked, otherwise null
				if (this._heControllerDevice != null)
				{
					// Only the first tracked point probe is used. A null value sends nothing to
					// the controller.
					var distance = this.TrackedProbes.OfType<TrackedPointProbe>().FirstOrDefault()?.GetCurrentValue(ComputedValueType.PositionDeltaX, false).Value;

					if (distance.HasValue)
					{
						this._heControllerDevice.NotifyPointCenterDistanceMm(distance.Value);
					}
				}

				this._outputValuesSender.SendValues(this.ComputedValues, this.ExtendedValues, this.ValueConverter, this.TrackedProbes);

				// Write results to file
				this._measurementDataExporter.Write(data.FrameId, data.RelativeTimeStampSec, this.ComputedValues, this.TrackedProbes);

				// Write custom values to file
				this.BinaryDataExporter.Write(data.FrameId, data.RelativeTimeStampSec, this.TrackedProbes, this.CustomValues);

				this.ToggleUnrestrictedRecordingModeIfNeeded();

				lock (this.TrackedProbesLock)
				{
					// Replace positions from TrackedProbes with positions from cloned ones and update circle and arrow points.
					CommitTrackedPositionsAndUpdatePoints(data.Images, this.PositionsTracker, this.TrackedProbes, false);
				}

				this._sw.Stop();
				this.IncrementFpsCounter();

				// Limited queue is thread safe, but synchronize with other accesses synchronized using this lock.
				lock (this._imageProcessingLock)
				{
					// Elapsed time covers tracking through commit of a computed frame. Frames that
					// only feed the balanced reference are not recorded.
					this._recentComputationTimesMs.Enqueue(this._sw.Elapsed.TotalMilliseconds);
				}
			}
			catch (Exception ex)
			{
				this._errorException = ex;
				this.RequestStop();
			}
		}

		/// <summary>
		/// Called for every dequeued item, so it is the single place where queued images are
		/// released.
		/// </summary>
		private static void FinalizeImages(RealtimeComputedData data, bool wasProcessed)
		{
			data.Dispose();
		}

		/// <summary>
		/// Toggle the unrestricted recording mode by checking computed values - if any value evaluates to 'true'.
		/// </summary>
		private void ToggleUnrestrictedRecordingModeIfNeeded()
		{
			// Switches the source only when the any-triggered state changes, so a steady state
			// causes no repeated calls.
			if (!this._isInTriggeredRecordingMode)
			{
				return;
			}

			bool isAnyValueTriggered = this.ComputedValues.Any(item => item.Value.IsTriggered);

			if (this._wasAnyValueTriggered == isAnyValueTriggered)
			{
				return;
			}

			this._multiImageSource.ToggleUnrestrictedRecordingMode(isAnyValueTriggered);
			this._wasAnyValueTriggered = isAnyValueTriggered;
		}


		/// <summary>
		/// Update tracked history with previous tracked probe result.
		/// </summary>
		internal static void UpdateTrackedHistory(TrackedProbe trackedProbe, TrackedProbe prevTrackedProbe)
		{
			if (trackedProbe == null)
			{
				throw new ArgumentNullException($"{nameof(trackedProbe)}");
			}
			if (trackedProbe.RequiredComputationHistoryLength == 0)
			{
				return;
			}

			trackedProbe.Previous = prevTrackedProbe;

			// Don't hold any reference deeper.
			TrackedProbe olderProbe = trackedProbe;
			for (int i = 0; i < trackedProbe.RequiredComputationHistoryLength; i++)
			{
				olderProbe = olderProbe?.Previous;
			}
			if (olderProbe != null)
			{
				olderProbe.Previous = null;
			}
		}

		protected override void DisposeInternal(Exception ex)
		{
			// Unsubscribes first, so no new images are queued while exporters and images are being
			// disposed.
			this._multiImageSource.NewImage -= this.MultiImageSourceOnNewImage;

			this._outputValuesSender.Dispose();
			this._measurementDataExporter.Dispose();

			lock (this._trackedImagesLock)
			{
				this._trackedImages?.Dispose();
				this._trackedImages = null;
			}

			base.DisposeInternal(ex);
		}
	}
}
