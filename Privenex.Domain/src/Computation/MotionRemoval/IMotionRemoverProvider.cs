using System.Linq;

namespace Privenex.Domain.Computation.MotionRemoval
{
	/// <summary>
	/// Creator of motion removers (in case of pure translation, one instance is shared and returned).
	/// </summary>
	/// <remarks>
	/// In post-processing options, the offset-corrected Z is used instead of predicted Z.
	/// </remarks>
	internal interface IMotionRemoverProvider
	{
		/// <summary>
		/// Z coordinate converted from from raw results to converted system.
		/// </summary>
		double? Z { get; }

		/// <summary>
		/// Creates a new motion remover. In case of pure translation, should return a shared instance from provider.
		/// </summary>
		/// <returns></returns>
		IMotionRemover TryCreateRemover();
	}
}
