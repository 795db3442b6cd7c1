using System.Runtime.Serialization;
using Privenex.Domain.Methods.ValueConverters;
using GalriNor.Tracking.TensileTracker;
using Utils.Logger;

namespace Privenex.Domain.Probes.Reference.Common;

/// <summary>
/// Contains user-configurable options for the tensile tracker.
/// </summary>
[DataContract(Name = "TensileTrackerOptions", Namespace = "")]
public class TensileTrackerOptions
{
    /// <summary>
    /// Whether are the points predicted (their velocity is estimated and therefore their position
    /// computed) from the recent trajectory if they are not detected or driven by the user?
    /// </summary>
    [DataMember(Name = nameof(PointPredictionEnabled), Order = 1)]
    public bool PointPredictionEnabled { get; set; }

    /// <summary>
    /// Value specifying the number of spatially-close points that contribute to the estimation
    /// of a predicted point.
    /// </summary>
    [DataMember(Name = nameof(SpatialPoints), Order = 2)]
    public int SpatialPoints { get; set; }

    /// <summary>
    /// Value specifying the number of frames in local neighborhood in time that contribute to the estimation
    /// of a predicted point (its predicted velocity).
    /// </summary>
    [DataMember(Name = nameof(TemporalHistoryFrames), Order = 3)]
    public int TemporalHistoryFrames { get; set; }

    /// <summary>
    /// Value specifying the maximum number of frames where the tracked object is not detected
    /// and therefore its position is predicted from the recent trajectory.
    /// </summary>
    [DataMember(Name = "ProbatoryPeriod", Order = 4)]
    public int ProbativePeriod { get; set; }

    /// <summary>
    /// Whether are outliers corrected when computing trajectories?
    /// </summary>
    [DataMember(Name = nameof(OutlierCorrectionEnabled), Order = 5)]
    public bool OutlierCorrectionEnabled { get; set; }

    /// <summary>
    /// Gets or sets the maximum allowed velocity of the observed point.
    /// </summary>
    [DataMember(Name = nameof(VelocityThresholdPxPerFrame), Order = 6)]
    public double VelocityThresholdPxPerFrame { get; set; }

    /// <summary>
    /// Creates a new instance and initialize it to default constant values.
    /// </summary>
    public TensileTrackerOptions()
    {
        // Both construction and deserialization go through the same defaults, so a new instance
        // already has positive counts and a positive velocity threshold.
        PostInitialize(newlyCreated: true);
    }

    /// <summary>
    /// Builds options whose tracker does not give up on a point while velocity filtering is active;
    /// the threshold is stored as given and is replaced by the tracker default only if it is zero
    /// or negative.
    /// </summary>
    internal static TensileTrackerOptions CreateForNeverLosingPoints(double velocityThresholdPxPerFrame)
    {
        // A zero or negative threshold turns prediction and outlier correction off, because
        // without a velocity limit no point is treated as lost.
        bool enable = velocityThresholdPxPerFrame > 0; // No loses if the velocity is ignored (or zero).

        return new TensileTrackerOptions()
        {
            OutlierCorrectionEnabled = enable,
            PointPredictionEnabled = enable,
            VelocityThresholdPxPerFrame = velocityThresholdPxPerFrame
        };
    }

    /// <summary>
    /// Called after this instance has been deserialized.
    /// </summary>
    /// <param name="context">The serialization context.</param>
    [OnDeserialized()]
    private void OnDeserialized(StreamingContext context)
    {
        // Data contract deserialization does not run the constructor, so missing or zero members
        // would otherwise stay at zero.
        PostInitialize(newlyCreated: false);
    }

    private void PostInitialize(bool newlyCreated)
    {
        GalriNor.Tracking.TensileTracker.TensileTrackerOptions defaultOptions = new();

        if (SpatialPoints <= 0)
        {
            // Any zero or negative value is treated as unset and replaced by the library default,
            // so saved files without this member still load with a usable value.
            SpatialPoints = defaultOptions.ProcessorOptions.CoordinateEstimator.PointSize;
        }

        // Only new instances take the default here; a loaded value of zero is kept, so a saved
        // setting of zero survives a round trip.
        if (newlyCreated && ProbativePeriod <= 0)
        {
            ProbativePeriod = defaultOptions.MaxNonComputedFrames;
        }

        if (TemporalHistoryFrames <= 0)
        {
            TemporalHistoryFrames = defaultOptions.ProcessorOptions.CoordinateEstimator.TimeLength;
        }

        if (VelocityThresholdPxPerFrame <= 0)
        {
            // The library default is used here as a pixel-per-frame threshold; in GetOptions the
            // stored value is converted before being passed back as MaxError.
            VelocityThresholdPxPerFrame = defaultOptions.ProcessorOptions.MaxError;
        }
    }

    private GalriNor.Tracking.TensileTracker.TensileTrackerOptions GetOptions(IValueConverter valueConverter, bool is3D)
    {
        if (valueConverter == null) throw new ArgumentNullException(nameof(valueConverter));

        var options = new GalriNor.Tracking.TensileTracker.TensileTrackerOptions()
        {
            ProcessorOptions =
            {
                Is3D = is3D,
                PredictionEnabled = PointPredictionEnabled,
                OutliersEnabled = OutlierCorrectionEnabled,
                MaxError = valueConverter.ConvertToVelocity(VelocityThresholdPxPerFrame),
            },
            MaxNonComputedFrames = ProbativePeriod
        };

        // The temporal and spatial sizes are set through this call together rather than as
        // separate initializer members.
        options.ProcessorOptions.SetLocalArea(TemporalHistoryFrames, SpatialPoints);

        options.ProcessorOptions.RunInParallel = true;

        return options;
    }

    internal ITensileTracker? TryCreateTensileTracker(int pointCount, IValueConverter valueConverter, bool is3D)
    {
        GalriNor.Tracking.TensileTracker.TensileTrackerOptions options = GetOptions(valueConverter, is3D);

        // When the library reports the options as disabled, no tracker is built and callers get
        // null.
        if (options.IsEnabled)
        {
            // The predictive tracker is wrapped so that the probative period
            // (MaxNonComputedFrames) applies on top of prediction.
            var tracker = new ProbatoryTensileTrackerDecorator(new PredictiveTensileTracker(pointCount, options));

            Log.Info($"Created {nameof(ITensileTracker)} with MaxFrames={tracker.Options.MaxNonComputedFrames} and {tracker.Options.ProcessorOptions}.");
            return tracker;
        }

        return null;
    }

    private static readonly ILogger Log = LogManager.GetLogger(typeof(TensileTrackerOptions));
}
