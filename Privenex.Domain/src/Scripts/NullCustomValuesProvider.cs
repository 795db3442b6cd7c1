/*
 * A no-op custom values provider: no script is compiled, Evaluate leaves valuesToUpdate unchanged,
 * and Dispose releases nothing, so it can be used where no scripts exist.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GalriNor.Types.Grid;
using Privenex.Domain.Probes;
using Privenex.Domain.Methods.Values;

namespace Privenex.Domain.Scripts
{
    public class NullCustomValuesProvider : ICustomValuesProvider
    {
        /// <summary>
		///     Compiles and runs the scripts contained in the current scanning method
		/// </summary>
		/// <returns>Task</returns>
		public Task CompileAndRunScriptsAsync()
		{
            // Returns an already completed task, so awaiting callers continue at once.
            return Task.CompletedTask;
		}

        public void Evaluate(double timestamp, IReadOnlyList<IComputedProbe> probes, IReadOnlyList<CameraImageB> images,
            Dictionary<ProbeValueId, ComputedValue> inputValues, IDictionary<ProbeValueId, ComputedValue> valuesToUpdate)
        {

        }

        public void Dispose()
        {

        }
    }
}
