namespace GalriNor.Types.Utilities
{
	/// <summary>Interface for random value selection.</summary>
	public interface IRandomNumberGenerator
	{
		/// <summary>
		/// The range is left to the implementation. Nothing here fixes it to [0, 1).
		/// </summary>
		double NextDouble();
	}
}
