/*
 * Shape shared by device messages: reply prefix plus wire formatting.
 */
namespace SyncApp.Domain.Commands
{
    public interface IDeviceMessage
    {
        internal string ResponsePrefix { get;  }
        internal string Format();
    }
}
