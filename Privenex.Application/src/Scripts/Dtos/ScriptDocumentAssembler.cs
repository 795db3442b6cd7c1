/*
 * Converts script documents between domain and DTO form by copying fields one to one. Custom value
 * documents map with their unit and associated method; generic documents map with the shared
 * fields only. The reverse mapping builds a custom value document from any ScriptDto but copies
 * only name, folder, code, references and imports, so unit, associated method and globals type are
 * not restored.
 */
using Privenex.Application.Requests.Scripts.Dtos;
using Privenex.Domain.Scripts;
using System;

namespace Privenex.Application.Scripts.Dtos
{
    internal static class ScriptDocumentAssembler
    {
        /// <summary>
        /// Unlike the reverse mapping, this one also carries GlobalsType, Unit and the associated
        /// method fields.
        /// </summary>
        public static CustomValueScriptDocumentDto ScriptDocumentToDto(CustomValueScriptDocument script)
        {
            return new CustomValueScriptDocumentDto
            {
                Name = script.Name,
                ScriptFolderPath = script.ScriptFolderPath,
                Code = script.Code,
                AssemblyReferences = script.AssemblyReferences,
                Imports = script.Imports,
                GlobalsType = script.GlobalsType,
                Unit = script.Unit,
                AssociatedMethodId = script.AssociatedMethodId,
                IsAssociatedMethod3D = script.IsAssociatedMethod3D,
            };
        }

        /// <summary>
        /// Copies every generic script document field into the DTO.
        /// </summary>
        public static GenericScriptDocumentDto ScriptDocumentToDto(GenericScriptDocument script)
        {
            return new GenericScriptDocumentDto
            {
                Name = script.Name,
                ScriptFolderPath = script.ScriptFolderPath,
                Code = script.Code,
                AssemblyReferences = script.AssemblyReferences,
                Imports = script.Imports,
            };
        }

        /// <summary>
        /// Accepts the base ScriptDto, so any DTO subtype maps to a custom value document; the
        /// constructor receives name, folder path and code.
        /// </summary>
        public static CustomValueScriptDocument ScriptDocumentDtoToDomain(ScriptDocumentDto scriptDto)
        {
            if (scriptDto == null) { throw new ArgumentNullException(nameof(scriptDto)); }
            return new CustomValueScriptDocument(scriptDto.Name, scriptDto.ScriptFolderPath, scriptDto.Code)
            {
                AssemblyReferences = scriptDto.AssemblyReferences,
                Imports = scriptDto.Imports,
            };
        }
    }
}
