using System;
using System.Collections.Generic;
using System.Reflection;

namespace Privenex.Application.Requests.Scripts.Dtos {
    /// <summary>
    /// Unit defaults to empty rather than null; the other reference members start null.
    /// </summary>
    public class CustomValueScriptDocumentDto {
        public string Name { get; set; }
        public string ScriptFolderPath { get; set; }
        public string Code { get; set; }
        public IList<Assembly> AssemblyReferences { get; set; }
        public IList<string> Imports { get; set; }
        public Type GlobalsType { get; set; }
        public string Unit { get; set; } = string.Empty;
        public string AssociatedMethodId { get; set; }
        public bool IsAssociatedMethod3D { get; set; }
    }
}
