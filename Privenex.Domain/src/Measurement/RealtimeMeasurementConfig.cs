using System.Runtime.Serialization;
using Privenex.Domain.Outputs.Exporters;
using ExportOptions = Privenex.Domain.Outputs.Exporters.ExportOptions;

namespace Privenex.Domain.Measurement;

/// <summary>
/// Configuration of an realtime measurement that is passed to <see cref="RealtimeMeasuring"/>.
///
/// Can be persisted - changes in different instances of this object does not have to have any effect to the measurement.
/// </summary>
[DataContract(Namespace = "", Name = "RealtimeMeasurementConfig")]
public class RealtimeMeasurementConfig
{
    /// <summary>
    /// Optional marker of the measurement having its recording data on local storage.
    /// </summary>
    [DataMember(Name = "RecordingMode")]
    public RecordingMode RecordingMode { get; set; }

    /// <summary>
    /// Target FPS of the recording. Can be only read, not changed to other value -
    /// measurement configuration (start - end dates) would be invalidated.
    /// 
    /// Denominator of digits after decimal point is 10^9.
    /// </summary>
    [DataMember(Name = "RecordingFps")]
    public double? RecordingFps { get; set; }

    /// <summary>
    /// Whether to compute the measurement in batch mode or in sequential one frame after one.
    ///
    /// Can be changed between measurements.
    /// </summary>
    [DataMember(Name = "IsBatchComputingModeEnabled")]
    public bool IsBatchComputingModeEnabled { get; set; }

    [DataMember(Name = "IsTriggeredRecordingModeEnabled")]
    public bool IsTriggeredRecordingModeEnabled { get; set; }

    /// <summary>
    /// Options controlling export options during the realtime to a distinct files, additional to those speficied in
    /// calculator configuration - e.g. activation and output directory.
    /// </summary>
    [DataMember(Name = "ExportOptions")]
    public ExportOptions DataExportOptions { get; private set; } = null!;

    [DataMember(Name = "VideoExportOptions")]
    public VideoExportOptions VideoExportOptions { get; private set; } = null!;

    [DataMember(Name = "AmbientDetectionOptions")]
    public Probes.Reference.Common.AmbientDetectionOptions AmbientDetectionOptions { get; private set; } = null!;

    /// <summary>
    /// The constructor ensures both option objects exist, so the null! initializers never remain
    /// null after construction.
    /// </summary>
    public RealtimeMeasurementConfig()
    {
        PostInitialize();
    }

    /// <summary>
    /// The DataContract serializer skips constructors, so the option objects are created here when
    /// the stored content lacks them.
    /// </summary>
    [OnDeserialized]
    void OnDeserialized(StreamingContext context)
    {
        PostInitialize();
    }

    void PostInitialize()
    {
        // The ??= assignment keeps deserialized options and only fills in missing ones.
        DataExportOptions ??= new();
        VideoExportOptions ??= new();
        AmbientDetectionOptions ??= new();
    }
}
