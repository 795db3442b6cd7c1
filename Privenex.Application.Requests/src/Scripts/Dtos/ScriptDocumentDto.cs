using System;
using System.Collections.Generic;
using System.Reflection;

namespace Privenex.Application.Requests.Scripts.Dtos {
    /// <summary>
    /// What every script document holds: its name, folder, code, references, imports and globals type.
    /// </summary>
    public class ScriptDocumentDto {
        public string Name { get; set; }
        public string ScriptFolderPath { get; set; }
        public string Code { get; set; }
        public IList<Assembly> AssemblyReferences { get; set; }
        public IList<string> Imports { get; set; }
        public Type GlobalsType { get; set; }
    }
}
