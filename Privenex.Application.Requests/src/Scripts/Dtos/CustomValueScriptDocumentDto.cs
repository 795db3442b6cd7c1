/*
 * Script document adding a unit (empty string by default), an associated method ID and a 3D flag.
 */
namespace Privenex.Application.Requests.Scripts.Dtos {
    public class CustomValueScriptDocumentDto : ScriptDocumentDto {
        public string Unit { get; set; } = string.Empty;
        public string AssociatedMethodId { get; set; }
        public bool IsAssociatedMethod3D { get; set; }
    }
}
