/*
 * Two method list kinds; StringEnumConverter makes Json.NET write them as their EnumMember strings
 * "realtime" and "offline" instead of 0 and 1.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Privenex.Application.Requests.Api.Queries
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MethodListType
    {
        [EnumMember(Value="realtime")]
        Realtime,

        [EnumMember(Value="offline")]
        Offline,
    }
}
