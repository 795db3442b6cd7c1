namespace Privenex.Domain.Common
{
	/// <summary>
	/// Freezable interface.
	/// </summary>
	public interface IFreezable
	{
		/// <summary>
		/// True if the object is frozen.
		/// </summary>
		bool IsFrozen { get; }

		/// <summary>
		/// Freezes object.
		/// </summary>
		void Freeze();
	}
}
