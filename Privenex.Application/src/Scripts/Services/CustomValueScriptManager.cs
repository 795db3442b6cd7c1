/*
 * Builds custom value script documents from stored script entities and from a template code held
 * in CustomValueScriptSettings. Each document gets the same set of assembly references and
 * namespace imports, so scripting code can compile it. GetAll walks the repository's file paths,
 * loading each entity and skipping any that fail. GetCustomValueScriptTemplate and
 * SetCustomValueScriptTemplate read and write the template code through the settings repository.
 * The two private helpers define the compilation environment that both paths hand out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Privenex.Application.Scripts.Dtos;
using Privenex.Domain.Repositories;
using Privenex.Domain.Scripts;
using Privenex.Domain.Scripts.Probes;
using Utils.Logger;
using GalriNor.Common.Deformations;
using GalriNor.Types.Grid;
using MathNet.Numerics;
using Microsoft.CodeAnalysis.Scripting;

namespace Privenex.Application.Scripts.Services
{

    public class CustomValueScriptManager : ICustomValueScriptManager
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(CustomValueScriptManager));

        private readonly ICustomValueScriptRepository _scriptRepository;
        private readonly ISettingsRepository<CustomValueScriptSettings> _settingsRepository;

        public CustomValueScriptManager(ICustomValueScriptRepository scriptRepository, ISettingsRepository<CustomValueScriptSettings> settingsRepository)
        {
            _scriptRepository = scriptRepository ?? throw new ArgumentNullException(nameof(scriptRepository));
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
        }

        public IList<CustomValueScriptDocument> GetAll()
        {
            var scripts = new List<CustomValueScriptDocument>();

            // Both lists are built once per call and shared: every document returned by this call
            // holds the very same list instances, so changing one document's references or imports
            // changes them for all of them.
            IList<Assembly> assemblyReferences = GetAssemblyReferences();
            IList<string> namespaceImports = GetNamespaceImports();
            
            IList<string> filePaths = _scriptRepository.FindAll().ToList();

            foreach (string filePath in filePaths)
            {
                // A failure in one file is logged and the loop moves on, so one bad script never
                // empties the result. The returned list can therefore hold fewer documents than
                // there are paths.
                try
                {
                    CustomValueScriptEntity script = _scriptRepository.Load(filePath);

                    // Every document is placed in the repository's EntityFolder, whichever file
                    // path it was loaded from.
                    var scriptDocument = new CustomValueScriptDocument(script.Id, _scriptRepository.EntityFolder, script.Code)
                    {
                        AssemblyReferences = assemblyReferences,
                        Imports = namespaceImports,
                        Unit = script.Unit,
                        AssociatedMethodId = script.AssociatedMethodId,
                        IsAssociatedMethod3D = script.IsAssociatedMethod3D
                    };

                    scripts.Add(scriptDocument);
                }
                catch (Exception exc)
                {
                    Log.Error($"Loading custom value script '{filePath}' failed.", exc);
                }
            }

            return scripts;

        }

        public CustomValueScriptDocument GetCustomValueScriptTemplate(string requestedCustomValueName, 
                                                                      string unit, string associatedMethodId, bool isAssociatedMethod3D)
        {

            // When no settings are stored, a default-constructed instance supplies the template
            // code.
            CustomValueScriptSettings settings = _settingsRepository.TryLoad() ?? new CustomValueScriptSettings();
            
            string scriptTemplateCode = settings.ScriptTemplateCode;

            // The requested name becomes the document id. Unlike GetAll, each call here builds
            // fresh reference and import lists for the one document.
            var document = new CustomValueScriptDocument(requestedCustomValueName, _scriptRepository.EntityFolder, scriptTemplateCode)
            {
                Unit = unit,    
                AssociatedMethodId = associatedMethodId,
                IsAssociatedMethod3D = isAssociatedMethod3D,
                AssemblyReferences = GetAssemblyReferences(),
                Imports = GetNamespaceImports(),
            };

            return document;
        }

        public void SetCustomValueScriptTemplate(string templateCode)
        {
            if (templateCode == null) throw new ArgumentNullException(nameof(templateCode));

            // A new settings object is saved holding only the template, so no other value from the
            // stored CustomValueScriptSettings is carried over. An empty string is accepted; only
            // null is rejected.
            var settings = new CustomValueScriptSettings()
            {
                ScriptTemplateCode = templateCode
            };

            _settingsRepository.Save(settings);
        }

        /// <summary>
        /// Lists the seven assemblies given to scripts. This list and the imports below are kept
        /// separately: PlaneTensor2D contributes an assembly here but no import, while IScriptProbe
        /// contributes an import but no entry in this list.
        /// </summary>
        private static IList<Assembly> GetAssemblyReferences()
        {
            return new List<Assembly>()
                   {
                       typeof(object).Assembly,
                       typeof(Queue<>).Assembly,
                       typeof(Enumerable).Assembly,
                       typeof(ICustomValueScript).Assembly,
                       typeof(CameraImageB).Assembly,
                       typeof(PlaneTensor2D).Assembly,
                       typeof(Fit).Assembly,
                   };
        }


        /// <summary>
        /// Namespaces imported into scripts so their code can use these types without qualifying
        /// them; each import needs its assembly among the references to resolve.
        /// </summary>
        private static IList<string> GetNamespaceImports()
        {
            return new List<string>()
                   {
                       typeof(object).Namespace, 
                       typeof(Queue<>).Namespace,
                       typeof(Enumerable).Namespace,
                       typeof(ICustomValueScript).Namespace,
                       typeof(IScriptProbe).Namespace,
                       typeof(CameraImageB).Namespace,
                       typeof(Fit).Namespace,
                   };
        }


    }
}
