/*
 * A device message whose reply text is parsed into TResponse.
 */
namespace SyncApp.Domain.Commands
{
    public interface IDeviceQuery<TResponse> : IDeviceMessage
    {
        internal TResponse Parse(string response);
    }
}
