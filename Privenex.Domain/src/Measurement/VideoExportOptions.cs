using System.Runtime.Serialization;

namespace Privenex.Domain.Measurement;

/// <summary>
/// The contract names are fixed, because renaming them breaks reading stored settings.
/// </summary>
[DataContract(Namespace = "", Name = "VideoExportOptions")]
public class VideoExportOptions
{
    internal const VideoEncoder DefaultEncoder = VideoEncoder.MotionJpeg;

    [DataMember(Name = "IsExportActive")]
    public bool IsExportActive { get; set; }

    [DataMember(Name = "ExportFilePath")]
    public string? ExportFilePath { get; set; }

    [DataMember(Name = "AppendTimestampToFilename")]
    public bool AppendTimestampToFilename { get; set; }

    /// <summary>
    /// ffmpeg -codecs -hide_banner
    /// Filepath extension will have priority over selected codec.
    /// </summary>
    [DataMember(Name = "Codec")]
    public string? Codec { get; set; }

    /// <summary>
    /// This runs before the members are read, so older content without an Encoder element keeps
    /// MotionJpeg instead of the enum's zero value.
    /// </summary>
    [OnDeserializing]
    void OnDeserializing(StreamingContext context)
    {
        // default value is not set when deserializing old content
        Encoder = VideoEncoder.MotionJpeg;
    }

    [DataMember(Name = "Encoder")]
    public VideoEncoder Encoder { get; set; } = VideoEncoder.MotionJpeg;
}
