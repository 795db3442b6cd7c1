using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.ComputedReference;

namespace Privenex.Domain.Computation
{
	/// <summary>
	/// Offline computation interface.
	/// </summary>
	public interface IOfflineMethodComputer : IMethodComputer
	{
		/// <summary>
		/// Shows last computed detection index.
		/// </summary>
		int LastComputedImageIndex { get; }

		/// <summary>
		/// Shows progress of computed images. 
		/// </summary>
		int ProgressValue { get; }
	}
}
