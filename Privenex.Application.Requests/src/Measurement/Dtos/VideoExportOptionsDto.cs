/*
 * Mutable settings for video export. A new instance has export off, no timestamp appended, and a
 * null path, encoder and codec until they are set.
 */
namespace Privenex.Application.Requests.Measurement.Dtos;

public class VideoExportOptionsDto
{
	public bool IsExportActive { get; set; }
	public string? ExportFilePath { get; set; }
	public bool AppendTimestampToFilename { get; set; }
	public VideoEncoderDto? Encoder { get; set; }
	public string? Codec { get; set; }
}
