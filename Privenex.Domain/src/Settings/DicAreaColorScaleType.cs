/*
 * Color scale kinds; nameof keeps each serialized Value equal to the member name, so renaming a
 * member also changes the stored text.
 */
using System.Runtime.Serialization;

using Utils.Common;

namespace Privenex.Domain.Settings;

[DataContract]
public enum DicAreaColorScaleType
{
    [EnumMember(Value = nameof(Linear))]
    Linear,
    [EnumMember(Value = nameof(Discrete))]
    Discrete,
}
