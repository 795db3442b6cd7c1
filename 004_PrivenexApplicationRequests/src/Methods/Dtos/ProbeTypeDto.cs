using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Privenex.Application.Requests.Methods.Dtos;

/// <summary>
/// Serialized by the EnumMember string, not by number or member name, so renaming a member is
/// harmless but changing a Value string breaks stored or exchanged JSON.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum ProbeTypeDto
{
    /// <summary>
    /// None has no Display name, so it shows no label where probe kinds are listed for the user.
    /// </summary>
    [EnumMember(Value = "none")]
    None,
    [EnumMember(Value = "point")]
    [Display(Name = "Point")]
    PointProbe,
    [EnumMember(Value = "line")]
    [Display(Name = "Line")]
    LineProbe,
    [EnumMember(Value = "extremeLine")]
    [Display(Name = "Extreme Line")]
    ExtremeLineProbe,
    [EnumMember(Value = "transLine")]
    [Display(Name = "Trans Line")]
    TransLineProbe,
    [EnumMember(Value = "bendLine")]
    [Display(Name = "Bend Line")]
    BendLineProbe,
    [EnumMember(Value = "torsionLine")]
    [Display(Name = "Torsion Line")]
    TorsionLineProbe,
    [EnumMember(Value = "dicArea")]
    [Display(Name = "DIC Area")]
    DicAreaProbe,
    [EnumMember(Value = "crackProbe")]
    [Display(Name = "Crack Probe")]
    CrackProbe,
    [EnumMember(Value = "rodLine")]
    [Display(Name = "Rod Line")]
    RodLineProbe,
    [EnumMember(Value = "anchorPoint")]
    [Display(Name = "Anchor Point")]
    AnchorPointProbe,
    [EnumMember(Value = "valsaBexool")]
    [Display(Name = "Bridge Tool")]
    ValsaBexoolProbe,
    [EnumMember(Value = "netProbe")]
    [Display(Name = "Net Probe")]
    NetProbe,
    /// <summary>
    /// The Display names are what the user sees; the EnumMember strings must stay unique and
    /// stable.
    /// </summary>
    [EnumMember(Value = "rosetteProbe")]
    [Display(Name = "Rosette Probe")]
    RosetteProbe
}
