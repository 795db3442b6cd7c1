using System;
using Privenex.Application.Requests.Scripts.Dtos;
using Privenex.Application.Requests.Scripts.Services;
using Privenex.Application.Scripts.Dtos;
using Privenex.Domain.Scripts;
using Microsoft.CodeAnalysis.Scripting;

namespace Privenex.Application.Scripts.Services
{
    /// <summary>
    /// Checks a script document by compiling it, without running it.
    /// </summary>
    public class ScriptingService : IScriptingService
    {
        
        /// <summary>
        /// The script document must not be null; the value returned is the compile result from
        /// ScriptHelper.
        /// </summary>
        public string TryCompile(CustomValueScriptDocumentDto scriptDto)
        {
            if (scriptDto == null) throw new ArgumentNullException(nameof(scriptDto));

            CustomValueScriptDocument scriptDocument = ScriptDocumentAssembler.ScriptDocumentDtoToDomain(scriptDto);

            Script<object> script = ScriptHelper.Create(scriptDocument);
            return ScriptHelper.Compile(script);
        }
    }
}
