namespace SyncApp.Domain.Commands
{
    /// <summary>
    /// Interface that defines a command to some device
    /// </summary>
	public interface IDeviceCommand : IDeviceMessage
    {
        /// <summary>
        /// The exact reply that marks the command as accepted.
        /// </summary>
        internal string SuccessResponse { get; }
    }
}
