using System.Collections.Generic;
using System.Linq;
using GalriNor.Types.Grid;
using Privenex.Domain.Probes;
using Privenex.Domain.Scripts.Probes;

namespace Privenex.Domain.Scripts
{
    /// <summary>
    /// One frame's data handed to ICustomValueScript.Evaluate: probes, images, camera models and
    /// input values keyed by their id.
    /// </summary>
    public class ScriptData
    {
        public ScriptData(IReadOnlyList<IComputedProbe> probes, IReadOnlyList<CameraImageB> images,
            IReadOnlyList<IScriptCameraModel> cameraModels, IReadOnlyDictionary<string, double?> inputs,
            IReadOnlyList<double> workingDistances, double distanceToMeasuringPlane)
        {
            Probes = probes;
            Images = images;
            CameraModels = cameraModels;
            Inputs = inputs;
            WorkingDistances = workingDistances;
            DistanceToMeasuringPlane = distanceToMeasuringPlane;
        }

        public IReadOnlyList<IScriptProbe> Probes { get; }
        public IReadOnlyList<CameraImageB> Images { get; }
        public IReadOnlyList<IScriptCameraModel> CameraModels { get; }
        public IReadOnlyDictionary<string, double?> Inputs { get; }
        public IReadOnlyList<double> WorkingDistances { get; }
        public double DistanceToMeasuringPlane { get; }

        /// <summary>
        /// The probe with this id and type, or null.
        /// </summary>
        public T GetProbe<T>(string id) where T : class, IScriptProbe
        {
            return Probes.FirstOrDefault(p => p.Id == id) as T;
        }
    }
}
