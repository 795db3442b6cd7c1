/*
 * Holds the name, source code and compile settings of one custom-value script. References and
 * imports start empty and can be replaced. The globals type is fixed to ScriptGlobals, so script
 * code can use that type's members directly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Privenex.Domain.Scripts
{
    public class CustomValueScriptDocument
    {
        public string Name { get; }

        public string ScriptFolderPath { get; }

        public string Code { get; }

        public IList<Assembly> AssemblyReferences { get; set; } = new List<Assembly>();

        public IList<string> Imports { get; set; } = new List<string>();

        public Type GlobalsType { get; }

        public string Unit { get; set; } = string.Empty;

        public string AssociatedMethodId { get; set; }

        public bool IsAssociatedMethod3D { get; set; }

        public CustomValueScriptDocument(string name, string scriptFolderPath, string code)
        {
            // Name must be non-empty and the folder path is not checked; code rejects only null,
            // so empty code is accepted.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(name));
            }

            Name = name;
            ScriptFolderPath = scriptFolderPath;
            Code = code ?? throw new ArgumentException("Value cannot be null or empty.", nameof(code));
            GlobalsType = typeof(ScriptGlobals);
        }
    }
}
