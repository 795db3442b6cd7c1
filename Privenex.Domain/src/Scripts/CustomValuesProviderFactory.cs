/*
 * Builds a custom values provider whose scripts have already been compiled and run by the time the
 * returned task completes. Camera models are wrapped for script access, then passed with the
 * working distances and the measuring-plane distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Scripts;
using GalriNor.Calibration.Intrinsics;

namespace Privenex.Domain.Scripts
{
    public class CustomValuesProviderFactory : ICustomValuesProviderFactory
    {
        private readonly ICustomValueScriptManager _scriptManager;

        public CustomValuesProviderFactory(ICustomValueScriptManager scriptManager)
        {
            _scriptManager = scriptManager;
        }

        public async System.Threading.Tasks.Task<ICustomValuesProvider> Create(
            IReadOnlyList<ProbeValueId> customValues,
            IReadOnlyList<CameraModel> cameraModels,
            IReadOnlyList<double> workingDistances,
            double distanceToMeasuringPlane)
        {
            // A null cameraModels list throws here, and a null element throws inside the
            // ScriptCameraModel constructor.
            var scriptCameraModels = cameraModels.Select(item => new ScriptCameraModel(item)).ToList();

            var provider = new CustomValuesProvider(
                _scriptManager,
                customValues,
                scriptCameraModels,
                workingDistances,
                distanceToMeasuringPlane);

            // Any exception from compiling or running the scripts surfaces through the returned
            // task, and no provider is returned.
            await provider.CompileAndRunScriptsAsync().ConfigureAwait(false);
            return provider;
        }
    }
}
