/*
 * Holds one generic script's name, folder and code, checked once on construction, with assembly
 * references and imports that callers may replace or add to before handing the document on.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Privenex.Domain.Scripts
{
    /// <summary>A generic script ready for the compiler: its code with the references and imports it needs.</summary>
    public class GenericScriptDocument
    {
        public GenericScriptDocument(string name, string scriptFolderPath, string code)
        {
            // A null or empty name throws; the folder path is not checked and may be null.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(name));
            }

            Name = name;
            ScriptFolderPath = scriptFolderPath;
            Code = code ?? throw new ArgumentNullException(nameof(code));
        }

        public string Name { get; }

        public string ScriptFolderPath { get; }

        public string Code { get; }

        public IList<Assembly> AssemblyReferences { get; set; } = new List<Assembly>();

        public IList<string> Imports { get; set; } = new List<string>();
    }
}
