namespace Privenex.Domain.Common
{
	/// <summary>
	/// A serializable entity class - easier to follow and less level of inheritance.
	/// </summary>
	public interface ISerializableEntity : IEntity
	{
		/// <summary>
		/// Flag for serialization.
		/// </summary>
		bool PreventSerialization { get; set; }
	}
}
