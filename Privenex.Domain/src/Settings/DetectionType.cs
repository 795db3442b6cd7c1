/*
 * Detection choices, serialized by their EnumMember text.
 */
using System.Runtime.Serialization;

using Utils.Common;

namespace Privenex.Domain.Settings;

[DataContract]
public enum DetectionType
{
    /// <summary>
    /// Serializes as CircleMarkers, so here the member name and the stored text differ.
    /// </summary>
    [EnumMember(Value = "CircleMarkers")]
    Circle,

    [EnumMember(Value = "SpecimenShapeAi")]
    SpecimenShapeAi
}
