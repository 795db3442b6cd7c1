using System;


namespace GalriNor.Types.Grid
{
	/// <summary>
	/// Interface for reference counting of reference types.
	/// </summary>
	/// <typeparam name="T">Reference typethe result of the retaining operation.</typeparam>
	public interface IReferenceCountable<out T> : IDisposable
	where T : class
	{
		/// <summary>Tries to retain this instance: increment reference count and return this instance.</summary>
		/// <returns>
		/// Returns the retained instance (by convenience of setting target variables this way)
		/// or null if the instance has already been disposed before.
		/// </returns>
		/// <exception cref="InvalidOperationException">Reference count integrity error detected.</exception>
		T Retain();
	}
}
