using System;
using System.Threading.Tasks;
using Privenex.Application.Requests.Scripts.Dtos;
using Privenex.Application.Requests.Scripts.Services;
using Privenex.Application.Scripts.Dtos;
using Privenex.Domain.Scripts;
using Microsoft.CodeAnalysis.Scripting;

namespace Privenex.Application.Scripts.Services
{
    /// <summary>
    /// Checks a script document by compiling it, or runs it.
    /// </summary>
    public class ScriptingService : IScriptingService
    {
        
        /// <summary>
        /// The script document must not be null; the value returned is the compile result from
        /// ScriptHelper.
        /// </summary>
        public string TryCompile(ScriptDocumentDto scriptDto)
        {
            if (scriptDto == null) throw new ArgumentNullException(nameof(scriptDto));

            CustomValueScriptDocument scriptDocument = ScriptDocumentAssembler.ScriptDocumentDtoToDomain(scriptDto);

            Script<object> script = ScriptHelper.Create(scriptDocument);
            return ScriptHelper.Compile(script);
        }

        /// <summary>
        /// Runs the script with globals pointing at its folder and returns the value it produces.
        /// </summary>
        public Task<T> RunAsync<T>(ScriptDocumentDto scriptDto)
        {
            if (scriptDto == null) throw new ArgumentNullException(nameof(scriptDto));

            CustomValueScriptDocument scriptDocument = ScriptDocumentAssembler.ScriptDocumentDtoToDomain(scriptDto);

            return ScriptHelper.RunAsync(ScriptHelper.Create<T>(scriptDocument), new ScriptGlobals { ScriptFolder = scriptDocument.ScriptFolderPath });
        }
    }
}
