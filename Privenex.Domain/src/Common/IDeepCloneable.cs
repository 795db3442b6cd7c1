namespace Privenex.Domain.Common
{
	/// <summary>
	/// Interface of deep cloneable objects.
	/// </summary>
	/// <typeparam name="T">Can be inferred in output.</typeparam>
	public interface IDeepCloneable<out T>
	{
		/// <summary>
		/// Creates deep clone.
		/// </summary>
		/// <returns></returns>
		T CreateDeepCopy();
	}
}
