/*
 * A serializable script record whose only data-contract member is Code; Id and
 * PreventSerialization are not written. Code is set by the constructor or deserialization.
 */
using System.Runtime.Serialization;
using Privenex.Domain.Common;

namespace Privenex.Domain.Scripts
{
    [DataContract(Name = "ScriptEntity", Namespace = "")]
    public class ScriptEntity : ISerializableEntity
    {
        public string Id { get; internal set; }

        public bool PreventSerialization { get; set; }

        [DataMember(Name = "Code")]
        public string Code { get; private set; }

        public ScriptEntity(string id, string code)
        {
            Id = id;
            Code = code;
        }
    }
}
