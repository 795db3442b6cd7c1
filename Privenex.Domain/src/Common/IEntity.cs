namespace Privenex.Domain.Common
{
	/// <summary>
	/// An entity identified by its string id (file name, device name).
	/// </summary>
	public interface IEntity : IGenericEntity<string>
	{
	}
}
