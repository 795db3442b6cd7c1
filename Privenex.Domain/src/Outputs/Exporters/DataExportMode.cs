/*
 * Export-mode choices, serialized by their EnumMember text; keep each Value unchanged when
 * renaming a member so that stored settings still load.
 */
using System.Runtime.Serialization;

using Utils.Common;

namespace Privenex.Domain.Outputs.Exporters;

[DataContract(Namespace = "")]
public enum DataExportMode
{
    [EnumMember(Value = "Off")]
    Off,

    [EnumMember(Value = "EveryTimeMomentFlush")]
    EveryTimeMomentFlush,

    [EnumMember(Value = "PostponedFlush")]
    PostponedFlush,
}
