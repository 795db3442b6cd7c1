/*
 * Names the probe types and fixes how each is written to JSON and shown in the user interface.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Privenex.Application.Requests.Methods.Dtos;

/// <summary>
/// StringEnumConverter writes these as strings in Newtonsoft.Json, using each EnumMember Value
/// instead of the member name.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum ProbeTypeDto
{
    /// <summary>
    /// None has no Display label; its JSON string is none.
    /// </summary>
    [EnumMember(Value = "none")]
    None,
    [EnumMember(Value = "point")]
    [Display(Name = "Point")]
    Point,
    [EnumMember(Value = "line")]
    [Display(Name = "Line")]
    Line,
    [EnumMember(Value = "extremeLine")]
    [Display(Name = "Extreme Line")]
    ExtremeLine,
    [EnumMember(Value = "transLine")]
    [Display(Name = "Trans Line")]
    TransLine,
    [EnumMember(Value = "bendLine")]
    [Display(Name = "Bend Line")]
    BendLine,
    [EnumMember(Value = "torsionLine")]
    [Display(Name = "Torsion Line")]
    TorsionLine,
    [EnumMember(Value = "dicArea")]
    [Display(Name = "DIC Area")]
    DicArea,
    [EnumMember(Value = "crackProbe")]
    [Display(Name = "Crack Probe")]
    CrackProbe,
    [EnumMember(Value = "rodLine")]
    [Display(Name = "Rod Line")]
    RodLine,
    [EnumMember(Value = "anchorPoint")]
    [Display(Name = "Anchor Point")]
    AnchorPoint,
    [EnumMember(Value = "valsaBexool")]
    [Display(Name = "Bridge Tool")]
    ValsaBexool,
    /// <summary>
    /// JSON strings need not match member names; for example, Net is written as netProbe. Renaming
    /// a member keeps the JSON, but editing a Value changes it.
    /// </summary>
    [EnumMember(Value = "netProbe")]
    [Display(Name = "Net Probe")]
    Net,
    [EnumMember(Value = "rosetteProbe")]
    [Display(Name = "Rosette Probe")]
    Rosette
}
