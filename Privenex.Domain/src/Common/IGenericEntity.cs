using System;

namespace Privenex.Domain.Common
{
	/// <summary>
	/// A light entity class - easier to follow and less level of inheritance.
	/// </summary>
	public interface IGenericEntity<out T> where T: IEquatable<T>
	{
		/// <summary>
		/// Id of an entity.
		/// </summary>
		T Id { get; }
	}
}
