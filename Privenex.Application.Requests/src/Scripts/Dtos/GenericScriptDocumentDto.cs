using System.Collections.Generic;

namespace Privenex.Application.Requests.Scripts.Dtos {
    /// <summary>
    /// A script document that is not bound to a custom value, such as the probe detection script.
    /// </summary>
    public class GenericScriptDocumentDto : ScriptDocumentDto {
    }

    /// <summary>
    /// All stored generic scripts.
    /// </summary>
    public class GenericScriptsDto {
        public IReadOnlyList<GenericScriptDocumentDto> Scripts { get; set; }
    }
}
