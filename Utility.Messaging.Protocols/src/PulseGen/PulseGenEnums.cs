/*
 * Defines the output and trigger modes whose numeric values travel on the wire, plus the three
 * PulseGen status outcomes.
 */
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Utility.Messaging.Common;

namespace Utility.Messaging.Protocols.PulseGen
{
    /// <summary>
    /// The integer values 0 and 1 are what the mode lines carry, through casts in the message
    /// classes.
    /// </summary>
    [DataContract(Name = nameof(PulseGenOutputMode), Namespace = ""),UsedImplicitly]
    public enum PulseGenOutputMode
    {
        [EnumMember(Value = "SingleEnded")]
        SingleEnded = 0,
        [EnumMember(Value = "Differential")]
        Differential = 1
    }

    [DataContract(Name = nameof(PulseGenTriggerMode), Namespace = ""), UsedImplicitly]
    public enum PulseGenTriggerMode
    {
        [EnumMember(Value = "Rising")]
        Rising = 0,
        [EnumMember(Value = "Falling")]
        Falling = 1
    }

    /// <summary>
    /// Has no wire numbers of its own; PulseGenStatusCodeExtensions maps it to status text and
    /// codes.
    /// </summary>
    public enum PulseGenStatusCode
    {
        Ok,
        Nok,
        UnknownCmd
    }
}
