/*
 * Lists the supported video codecs, serialized by member name through a DataContract with an empty
 * XML namespace.
 */
using System.Runtime.Serialization;
using GalriNor.Types.Geometry.Transforms;
using Privenex.Domain.Methods.Values;

namespace Privenex.Domain.Measurement
{
  /// <summary>
  /// Supported video codecs.
  /// </summary>
  [DataContract(Namespace = "")]
  public enum VideoEncoder
  {
    [EnumMember] Uncompressed,
    [EnumMember] MotionJpeg,
    [EnumMember] Mpeg4
  }
}
