using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.ComputedReference;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using GalriNor.Tracking.Search.Stereo;
using System.Collections.Generic;
using Privenex.Domain.Cameras;
using Privenex.Domain.Methods;
using Privenex.Domain.Probes;
using CameraLibrary.Common.ImageSource.PlayerRecorder;

namespace Privenex.Domain.Computation
{
	/// <summary>
	/// Computer controller.
	/// </summary>
	public interface IMethodComputer
	{
		/// <summary>
		/// Gives access to the converter of computed values.
		/// </summary>
		IValueConverter ValueConverter { get; }

		/// <summary>
		/// Requests the computation to stop.
		/// </summary>
		void RequestStop();

		/// <summary>
		/// Gets the stereo estimates used in the lastly finished computation.
		/// </summary>
		/// <param name="aois"></param>
		/// <returns></returns>
		List<IStereoEstimate>[] GetUsedStereoEstimates(IReadOnlyList<Rectangle2I> aois);

		/// <summary>
		/// Get the lastly computed probes.
		/// </summary>
		/// <returns></returns>
		IList<IComputedProbe> GetLastProbes();
		
		/// <summary>
		/// Gets the latest values computed with FPS within the given value history length.
		/// </summary>
		/// <param name="timeStampSeconds">timestamp in seconds of measurement since the start.</param>
		/// <returns></returns>
		IDictionary<ProbeValueId, ComputedValue> GetLastValues(out double timeStampSeconds);

		/// <summary>
		/// Gets the latest values computed with FPS within the given value history length.
		/// </summary>
		/// <returns></returns>
		ComputedValuesHistory GetLastValuesHistory();

		/// <summary>
		/// Gets the latest spectra computed at a lower FPS within the given value history length.
		/// </summary>
		/// <param name="timeStampSeconds">timestamp in seconds of measurement since the start.</param>
		/// <returns></returns>
		IDictionary<ProbeValueId, (ProminentFrequencyInfo peaks, System.Numerics.Complex[] values)?> GetLastSpectra(out double timeStampSeconds);

		/// <summary>
		/// Gets calculated FPS
		/// </summary>
		/// <returns></returns>
		double GetFps();
	}
}
