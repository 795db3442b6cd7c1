/*
 * Adds three optional members to a ScriptEntity: a unit, an associated method id and a 3D flag.
 */
namespace Privenex.Domain.Scripts
{
    using System.Runtime.Serialization;

    [DataContract(Name = "CustomValueScriptEntity", Namespace = "")]
    public class CustomValueScriptEntity : ScriptEntity
    {
        /// <summary>
        /// The serializer does not run constructors, so when stored data has no Unit the field
        /// stays null. The getter below turns that null into an empty string.
        /// </summary>
        [DataMember(Name = "Unit", IsRequired = false)]
        private string _unit;

        public CustomValueScriptEntity(string id, string code)
            : base(id, code)
        {
        }

        public string Unit
        {
            get => this._unit ?? string.Empty;
            set => this._unit = value;
        }

        [DataMember(Name = "AssociatedMethodId", IsRequired = false)]
        public string AssociatedMethodId { get; set; }

        [DataMember(Name = "IsAssociatedMethod3D", IsRequired = false)]
        public bool IsAssociatedMethod3D { get; set; }
    }
}
