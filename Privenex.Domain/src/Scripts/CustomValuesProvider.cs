/*
 * Turns custom probe values into numbers by running one script per value.
 * CompileAndRunScriptsAsync must finish before Evaluate or Dispose, which throw otherwise. It
 * matches each value to the script whose Name equals the value's ProbeId, then compiles and runs
 * that script to get an instance. Each Evaluate call runs every instance in parallel over the
 * current probes, images and inputs. It writes a ComputedValue with any error message into the
 * caller's dictionary. Errors are kept per value in a slot array, and once a slot is filled that
 * value's script is not called again.
 */
namespace Privenex.Domain.Scripts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using GalriNor.Types.Grid;

    using Methods.Values;

    using Privenex.Domain.Probes;
    using Scripts.Probes;
    using Utils.Logger;

    public class CustomValuesProvider : ICustomValuesProvider, IDisposable
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(CustomValuesProvider));

        private readonly ICustomValueScriptManager _scriptManager;
        private readonly IReadOnlyList<ProbeValueId> _customValues;
        private readonly IReadOnlyList<IScriptCameraModel> _cameraModels;
        private readonly IReadOnlyList<double> _workingDistances;
        private readonly double _distanceToMeasuringPlane;
        /// <summary>
        /// One slot per custom value, at the same index as in _customValues. A non-null slot holds
        /// the compile or evaluation error and is reported on every later Evaluate call.
        /// </summary>
        private readonly string[] _lastErrorMessages;

        /// <summary>
        /// Stays null until compilation runs. A value whose script is missing or failed to compile
        /// maps to null.
        /// </summary>
        private IDictionary<ProbeValueId, ICustomValueScript> _customValueScripts;

        /// <summary>
        /// Guards writes to the caller's dictionary, which Parallel.For in Evaluate reaches from
        /// several threads.
        /// </summary>
        private readonly object _updateValuesLock = new object();

        public CustomValuesProvider(
            ICustomValueScriptManager scriptManager,
            IReadOnlyList<ProbeValueId> customValues,
            IReadOnlyList<IScriptCameraModel> cameraModels,
            IReadOnlyList<double> workingDistances,
            double distanceToMeasuringPlane
            )
        {
            if (customValues == null)
            {
                throw new ArgumentNullException(nameof(customValues));
            }

            // Rejects the whole list if even one entry is not a custom value.
            if (customValues.Any(o => !o.IsCustomValue))
            {
                throw new ArgumentException("Only custom values are allowed.");
            }

            this._scriptManager = scriptManager;
            this._customValues = customValues;
            this._cameraModels = cameraModels;
            this._workingDistances = workingDistances;
            this._distanceToMeasuringPlane = distanceToMeasuringPlane;
            this._lastErrorMessages = new string[this._customValues.Count];
        }

        public async Task CompileAndRunScriptsAsync()
        {
            // The lambda returns a Task, so Task.Run unwraps it and this await ends only when all
            // scripts have been compiled and run.
            await Task.Run(() => this.CompileAndRunScripts(this._scriptManager, this._customValues)).ConfigureAwait(false);
        }

        private async Task CompileAndRunScripts(ICustomValueScriptManager scriptManager, IReadOnlyList<ProbeValueId> customValues)
        {
            // Each call starts a fresh map.
            this._customValueScripts = new Dictionary<ProbeValueId, ICustomValueScript>();

            var availableScripts = scriptManager.GetAll();

            for (int i = 0; i < customValues.Count; i++)
            {
                var customValue = customValues[i];
                // Takes the first available script whose Name equals the ProbeId. Any other script
                // with the same name is ignored.
                var scriptDocument = availableScripts.FirstOrDefault(o => o.Name == customValue.ProbeId);

                if (scriptDocument == null)
                {
                    // A missing script gets a null entry but no error message, so Evaluate later
                    // writes a null result with a null ErrorMessage for it.
                    this._customValueScripts[customValue] = null;

                    Log.Info($"Script file for custom value '{customValue.ProbeId}' has not been found.");
                    continue;
                }

                var script = ScriptHelper.Create<ICustomValueScript>(scriptDocument);

                var compileErrorMsg = ScriptHelper.Compile(script);

                if (compileErrorMsg != null)
                {
                    this._customValueScripts[customValue] = null;
                    // Storing the compile error in slot i makes Evaluate skip this value and
                    // report the message every time.
                    this._lastErrorMessages[i] = compileErrorMsg;

                    var msg = $"Compiling of custom value script '{scriptDocument.Name}' failed.{Environment.NewLine}" + compileErrorMsg;

                    Log.Error(msg);
                    continue;
                }

                try
                {
                    var scriptData = new ScriptGlobals { ScriptFolder = scriptDocument.ScriptFolderPath };

                    // The instance returned by running the script is what Evaluate calls for each
                    // frame.
                    var scriptInstance = await ScriptHelper.RunAsync(script, scriptData).ConfigureAwait(false);

                    this._customValueScripts[customValue] = scriptInstance;

                    Log.Info($"Custom value script '{scriptDocument.Name}' is successfully compiled and run. It is going to be used for evaluation during measurement.");
                }
                catch (Exception exc)
                {
                    this._customValueScripts[customValue] = null;
                    var msg = $"Running of custom value script '{scriptDocument.Name}' failed.";

                    Log.Error(msg, exc);
                    // A run failure stops the loop by throwing. Values after this one get no entry
                    // in the map.
                    throw new InvalidOperationException(msg);
                }
            }

            // The map is keyed by ProbeValueId, so two list entries that are equal as keys share
            // one entry. For example, three values with two equal give 2 entries, and this
            // exception is thrown.
            if (this._customValueScripts.Count != customValues.Count)
            {
                throw new InvalidOperationException($"Custom value script count [{customValues.Count}] expected, but [{this._customValueScripts.Count}] scripts has bean created");
            }
        }

        public void Evaluate(double timestamp, IReadOnlyList<IComputedProbe> probes, IReadOnlyList<CameraImageB> images, Dictionary<ProbeValueId, ComputedValue> inputValues, IDictionary<ProbeValueId, ComputedValue> valuesToUpdate)
        {
            if (valuesToUpdate == null)
            {
                throw new ArgumentNullException(nameof(valuesToUpdate));
            }

            if (this._customValueScripts == null)
            {
                throw new InvalidOperationException("Logic error - scripts should be already compiled and run.");
            }

            // An empty map means there were no custom values, so valuesToUpdate is left untouched.
            if (this._customValueScripts.Count == 0)
            {
                return;
            }

            // Script inputs are keyed by ProbeId and unwrapped to the bare value. ToDictionary
            // throws if two inputs share a ProbeId.
            var inputs = inputValues.ToDictionary(k => k.Key.ProbeId, v => v.Value.Value);

            Parallel.For(0, this._customValues.Count, i =>
            {
                var customValue = this._customValues[i];
                var script = this._customValueScripts[customValue];

                // Each iteration builds its own ScriptData, so parallel scripts share only the
                // read-only collections passed in.
                var data = new ScriptData(probes, images, this._cameraModels, inputs, this._workingDistances, this._distanceToMeasuringPlane);

                double? evaluationResult = null;
                var errorMsg = this._lastErrorMessages[i];

                try
                {
                    // A value runs only while its slot has no error. A null script, for a missing
                    // file, leaves the result null.
                    if (errorMsg == null)
                    {
                        evaluationResult = script?.Evaluate(timestamp, data);
                    }
                }
                catch (Exception exc)
                {
                    // The first exception is stored in the slot, so this script is never evaluated
                    // again by this provider.
                    this._lastErrorMessages[i] = errorMsg = exc.Message;
                    Log.Error($"Failed to evaluate custom value '{customValue.ProbeId}'.", exc);
                }

                lock (this._updateValuesLock)
                {
                    // The result is null whenever the script was skipped, missing or threw.
                    // ErrorMessage then explains the first two error cases.
                    valuesToUpdate[customValue] = new ComputedValue(evaluationResult) { ErrorMessage = errorMsg };
                }
            });
        }

        /// <summary>
        /// Throws if compilation never ran. Otherwise it disposes each script instance that
        /// implements IDisposable, and the null-conditional call skips null entries.
        /// </summary>
        public void Dispose()
        {
            if (this._customValueScripts == null)
            {
                throw new InvalidOperationException("Logic error - scripts should be already compiled and run.");
            }

            foreach (var kvp in this._customValueScripts)
            {
                (kvp.Value as IDisposable)?.Dispose();
            }
        }
    }
}
