/*
 * Builds script documents from the generic script repository; the only script it produces is the
 * probe type detection script stored under a fixed name. A document bundles the stored code with
 * the assemblies and namespaces it needs. These include the standard library, image types, the
 * application and domain assemblies and the ONNX and YOLOv5 scoring libraries. GetAll is built on
 * GetProbeDetectionScript, so both yield nothing for that script when it is missing or its
 * references cannot be loaded.
 */
using Privenex.Application.Requests.Scripts.Services;
using Privenex.Domain.Repositories;
using Privenex.Domain.Scripts;
using GalriNor.Types.Grid;
using System;
using System.Collections.Generic;
using System.Reflection;
using Utils.Common;
using Utils.Logger;

namespace Privenex.Application.Scripts.Services
{
  public class GenericScriptManager:
    IGenericScriptManager
  {
    private static readonly ILogger Log = LogManager.GetLogger(typeof(GenericScriptManager));

    /// <summary>
    /// Repository key of the probe detection script; both the existence check and the load use this
    /// name.
    /// </summary>
    private const string ProbeTypeDetectionScriptName = "ProbeTypeDetector";
    private readonly IGenericScriptRepository _repository;

    public GenericScriptManager(IGenericScriptRepository repository)
    {
      _repository = repository ?? throw new ArgumentNullException(nameof(repository));
    }

    /// <summary>
    /// Returns at most one document; an empty list means the probe detection script is absent or
    /// its references failed to load.
    /// </summary>
    public IList<GenericScriptDocument> GetAll()
    {
      var result = new List<GenericScriptDocument>();

      var probeDetectionScript = GetProbeDetectionScript();
      if (probeDetectionScript != null)
        result.Add(probeDetectionScript);

      return result;
    }

    public GenericScriptDocument GetProbeDetectionScript()
    {
      // Contains is checked first, so a missing script yields null without calling Load.
      if(_repository.Contains(ProbeTypeDetectionScriptName) == false)
        return null;
      
      var script = _repository.Load(ProbeTypeDetectionScriptName);
      
      IList<Assembly> assemblyReferences;
      try
      {
        // The two Assembly.Load calls resolve libraries by name at run time; if either cannot be
        // loaded, the exception is caught below.
        assemblyReferences = new[] {
          typeof(object).Assembly, typeof(CameraImageB).Assembly, //  Standard library / Grid
          typeof(IProbeDetectionService).Assembly, typeof(GenericScriptManager).Assembly, //  Application
          typeof(ScriptGlobals).Assembly, //  Domain
          Assembly.Load("Microsoft.ML.OnnxRuntime"),
          Assembly.Load("Yolov5Net.Scorer")
        };
      }
      catch (Exception exc)
      {
        // A reference load failure is logged as a warning and turned into null, the same result as
        // a missing script, so GetAll then returns an empty list.
        Log.Warn("Load referenced assemblies for ProbeDetectionScript failed.", exc);
        return null;
      }

      // The namespaces of these types are handed to the document as imports, next to the assembly
      // references above.
      var addImports = new[] {
        typeof(CameraImageB).Namespace, typeof(GalriNor.Types.Calibration.CameraPointPx).Namespace,
        typeof(IProbeDetectionService).Namespace,
        typeof(Privenex.Application.Requests.Scripts.Dtos.ScriptProbeDto).Namespace,
      };

      // The document takes the stored script's id, the repository's entity folder and the stored
      // code.
      var document = new GenericScriptDocument(script.Id, _repository.EntityFolder, script.Code);
      document.AssemblyReferences = assemblyReferences;
      document.Imports = addImports;

      return document;
    }
  }
}
