using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs.Exporters;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Probes.Services;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using CameraLibrary.Common.ImageSource.RandomAccess;
using Privenex.Domain.Scripts;
using Privenex.Domain.Utilities;
using Privenex.Domain.Methods.ValueConverters;

namespace Privenex.Domain.Computation
{
	/// <summary>
	/// Replays recorded images on a background task, one computed index at a time, and stores
	/// per-frame results in the method's data storage.
	/// </summary>
	internal sealed class OfflineMethodComputer : MethodComputer, IOfflineMethodComputer
	{
		private readonly IRecordedImagesAccessor _imagesAccessor;
		private readonly ComputedDataStorage _dataStorage;

		public int LastComputedImageIndex { get; private set; } = -1;

		public OfflineMethodComputer(
			OfflineMethod method,
			Func<IInputValuesProvider> inputServiceFactory,
			Func<IResultsExporter> binaryDataExporterFactory,
			IPositionsTrackerFactory positionsTackerFactory,
			IComputedReferenceProbeFactory computedReferenceProbeFactory,
			ITrackedProbeFactory trackedProbeFactory,
			ICustomValuesProvider customValuesProvider,
			ISpecimenAiDetector specimenAiDetector,
			IFixedDisplayCoordinatesMapperFactory fixedDisplayCoordinatesMapperFactory,
			Action onStarted,
			Action onReferenceSet,
			Action<Exception> onStopped,
			IProgress<int> referenceProgress,
			bool storeValuesHistory)
			:base(method, inputServiceFactory, binaryDataExporterFactory, positionsTackerFactory, computedReferenceProbeFactory, trackedProbeFactory, customValuesProvider, specimenAiDetector, fixedDisplayCoordinatesMapperFactory, onReferenceSet, onStopped, referenceProgress, storeValuesHistory)
		{
			this._imagesAccessor = method.ImagesAccessor ?? throw new ArgumentNullException(nameof(method.ImagesAccessor));
			// Storage must already exist on the method because every computed frame is written
			// into it by time index.
			this._dataStorage = method.DataStorage ?? throw new InvalidOperationException($"{nameof(method.DataStorage)} in {nameof(method)} must be created before creating computer.");

			// Note: onStart must be called in background thread because we need thread that called constructor to create also Privenex.Domain.Inputs.ExternalDllInputValuesProvider in inputServiceFactory().
			// Otherwise edit script would throw error accessing thread bound object and compilation of script would fail.
			Task.Run(() =>
			{
				onStarted();

				// Indices are materialized once so the balanced-reference copy step can address
				// them by position after the loop.
				int[] computedIndices = method.EnumerateComputedIndices().ToArray();
				this.ComputeAllImages(computedIndices, method.ReferenceIndex, method.EndIndex);
			});
		}


		public int ProgressValue { get; private set; }


		public override void RequestStop()
		{
			// Repeated stop requests return early so base.RequestStop runs once.
			if (this.StopRequested)
			{
				return;
			}

			base.RequestStop();
			this.StopRequested = true;
		}


		private void ComputeAllImages(IReadOnlyList<int> computedIndices, int referenceIndex, int endIndex)
		{
			// Kept outside the loop so the finally block can dispose images left over when
			// ComputeImage throws.
			DisposableList<CameraImageB> images = null;
			Exception exception = null;
			// Paired with the restore in finally, and both run on this same background thread.
			ThreadExecutionStateHelper.DisableSystemIdleStatesForCallingThread();

			try
			{
				foreach (int i in computedIndices)
				{
					if (this.StopRequested)
					{
						break;
					}

					try
					{
						// Missing or unreadable frames surface as InvalidOperationException and
						// are skipped without stopping the run.
						images = this._imagesAccessor.GetImages(i);
					}
					catch (InvalidOperationException)
					{
						continue;
					}

					if (images != null)
					{
						this.ComputeImage(i, images);
						images.Dispose();
						images = null;

						this.LastComputedImageIndex = i;
						// Percentage of the span from reference to end, rounded to the nearest
						// integer, e.g. reference 10, end 110, index 60 gives 50. Equal reference
						// and end indices divide by zero.
						this.ProgressValue = (int)((100.0 * (i - referenceIndex)) / (endIndex - referenceIndex) + 0.5);
						this.IncrementFpsCounter();
					}
				}

				// While balancing, the first n-1 frames only feed the reference and produce no
				// results, so the nth result is copied back to them.
				if (this.BalancedReferenceComputer != null && computedIndices.Count >= this.BalancedReferenceComputer.BalancedImageCount)
				{
					// Copy lastly computed results to previous balanced images.
					int n = this.BalancedReferenceComputer.BalancedImageCount;
					// The nth computed index is the first frame for which results exist once
					// balancing is complete.
					int sourceIndex = computedIndices[n - 1];
					for (int i = 0; i < n - 1; i++)
					{
						this._dataStorage.CopyDataTo(sourceIndex, computedIndices[i]);
					}
				}
			}
			catch (Exception ex)
			{
				exception = ex;
				// Any failure ends the run, and the exception is handed to DisposeInternal as the
				// stop reason.
				this.RequestStop();
			}
			finally
			{
				// Copying the input data file is attempted whether the run finished, was stopped
				// or failed.
				if (!String.IsNullOrEmpty(this.InputValuesProvider.InputDataFilePath))
				{
					this.BinaryDataExporter.CopyFileToExportDirectory(this.InputValuesProvider.InputDataFilePath);
				}

				ThreadExecutionStateHelper.RestoreIdleStatesForCallingThread();

				images?.Dispose();
				this.DisposeInternal(exception);
			}
		}

		/// <summary>
		/// Runs one frame in order: read inputs, set the reference or track, update probes,
		/// evaluate custom values, store, export, commit positions.
		/// </summary>
		private void ComputeImage(int timeIndex, IReadOnlyList<CameraImageB> images)
		{
			if (this.PositionsTracker == null)
			{
				throw new InvalidOperationException("Tracker is not used.");
			}

			// Time stamp and input values are always taken from the first image of the group.
			var img0 = images.First();
			var timeStampSec = img0.TimeStampSec;
			IReadOnlyList<IComputedProbe> clonedData;

			// Step 1): Acquire all values required for the computation (execute Scripts).
			lock (this.ValuesLock)
			{
				this.InputValuesProvider.UpdateLastValues(img0.Id, this.InputValues);
			}

			bool isFirstRun = this.TrackedProbes == null;
			// The first frame that completes the reference only sets it up and creates probes, and
			// is not tracked against itself.
			if (isFirstRun)
			{
				DisposableList<CameraImageB> balancedImages = null;
				if (this.BalancedReferenceComputer != null)
				{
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
				this.SetReference(balancedImages ?? images);

				// Note: Tracked probes have reference already set and need to compute tracked positions prior to the PointProbe creation.
				this.TrackedProbes = this.CreateTrackedProbes(false);

				// Release balanced images. Any other code has a chance to retain them.
				balancedImages?.Dispose();
			}
			else
			{
				// Step 2): Track positions.
				this.PositionsTracker.Track(images, this.TrackedPositions);
			}

			lock (this.TrackedProbesLock)
			{
				this.TrackedProbesTimeStampSeconds = timeStampSec;

				// Update previous history in tracked probes.
				if (this.LastComputedImageIndex > -1)
				{
					UpdateTrackedHistory(this.TrackedProbes, this._dataStorage, this.LastComputedImageIndex);
				}

				// Step 3): Update tracked probes according to the result from the tracker.
				var anchorPointCameraPtsPx = (this.PositionsTracker as PositionsTracker2D)?.AnchorPointCameraPtsPx;
				UpdateTrackedProbes(timeStampSec, this.TrackedPositions, this.TrackedProbes, anchorPointCameraPtsPx, false);

				// Deep copies are taken before CommitTrackedPositionsAndUpdatePoints changes the
				// live probes, and these copies are what storage keeps.
				clonedData = this.TrackedProbes.Select(probe => probe.CreateDeepCopy()).ToList();
			}

			lock (this.ValuesLock)
			{
				this.TrackedValuesTimeStampSeconds = timeStampSec; // These custom values are computed in next step and are always on same time stamp as TrackedProbes.

				// Step 4): Evaluate custom values (execute scripts)
				this.CustomValuesProvider.Evaluate(timeStampSec, this.TrackedProbes, images, this.InputValues, this.CustomValues);

				// Step 5): Update computed values for UI display
				UpdateComputedValues(timeIndex, timeStampSec, timeStampSec, this.InputValues, this.CustomValues,
					this.TrackedProbes, this.ComputedValues, this.ExtendedValues, this.SpectrumValues);

				// Step 6): Store values in the result history
				this.StoreComputedValuesInHistory(timeStampSec);
			}

			// Step 7): Write results to file
			this.BinaryDataExporter.Write(timeIndex, timeStampSec, this.TrackedProbes, this.CustomValues);

			lock (this.TrackedProbesLock)
			{
				// Dictionaries are copied so storage does not see later changes made to the live
				// collections.
				var clonedCustomValues = new Dictionary<ProbeValueId, ComputedValue>(this.CustomValues);
				var clonedSpectrumValues = new Dictionary<ProbeValueId, (ProminentFrequencyInfo, Complex[])?>(this.SpectrumValues);
				this._dataStorage.SetData(timeIndex, clonedData, clonedCustomValues, clonedSpectrumValues);

				// Replace positions from cloned TrackedProbes and update circle and arrow points.
				CommitTrackedPositionsAndUpdatePoints(images, this.PositionsTracker, this.TrackedProbes, false);
			}
		}


		/// <summary>
		/// Sets Previous on each probe by position, so stored probes for that index must match the
		/// count and order of trackedProbes.
		/// </summary>
		internal static void UpdateTrackedHistory(IList<TrackedProbe> trackedProbes, ComputedDataStorage dataStorage, int previousTimeIndex)
		{
			if (trackedProbes == null)
			{
				throw new ArgumentNullException(nameof(trackedProbes));
			}
			if (dataStorage == null)
			{
				throw new ArgumentNullException(nameof(dataStorage));
			}
			if (previousTimeIndex < 0)
			{
				return;  // No history is present yet.
			}

			var prevProbes = dataStorage.ComputedProbes[previousTimeIndex];

			for (int i = 0; i < trackedProbes.Count; i++)
			{
				// A stored probe that is not a TrackedProbe throws InvalidCastException.
				var prev = (TrackedProbe)prevProbes[i];
				trackedProbes[i].Previous = prev;
			}
		}
	}
}
