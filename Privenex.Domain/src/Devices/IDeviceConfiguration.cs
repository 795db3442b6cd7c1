using Privenex.Domain.Common;

namespace Privenex.Domain.Devices
{
	/// <summary>
	/// The stored configuration of an input or output device, saved by its id.
	/// </summary>
	public interface IDeviceConfiguration : ISerializableEntity
	{
	}
}
