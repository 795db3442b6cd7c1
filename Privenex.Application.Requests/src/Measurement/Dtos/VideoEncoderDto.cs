/*
 * Lists video encoder choices. Only Uncompressed takes its display name from the Strings resource;
 * the other two use fixed text.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Measurement.Dtos;

public enum VideoEncoderDto
{
    [Display(ResourceType = typeof(Strings), Name = "Uncompressed")]
    Uncompressed,
    
    [Display(Name = "Motion JPEG")]
    MotionJpeg,
    
    [Display(Name = "MPEG-4")]
    Mpeg4,
}
