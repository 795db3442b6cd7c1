using System;
using System.Threading.Tasks;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Methods;

namespace Privenex.Domain.Computation
{
	/// <summary>
	/// Method computer controller factory.
	/// </summary>
	public interface IMethodComputerFactory
	{
		/// <summary>
		/// Creates a computer for realtime measurement.
		/// </summary>
		Task<IMethodComputer> CreateRealtime(IMultiImageSourceExt multiImageSource, RealtimeMethod method,
			Action onStarted, Action onReferenceSet, Action<Exception> onStopped,
			MeasurementMode mode);
		/// <summary>
		/// Creates a computer for offline measurement.
		/// </summary>
		Task<IMethodComputer> CreateOffline(OfflineMethod method,
			Action onStarted, Action onReferenceSet, Action<Exception> onStopped, IProgress<int> referenceProgress);
		/// <summary>
		/// Creates a computer for imported results.
		/// </summary>
		IMethodComputer CreateImported(OfflineMethod method,
			Action onStarted, Action<Exception> onStopped);
	}
}
