using System.Threading.Tasks;

namespace SyncApp.Domain.Services.Connections
{
	public interface ITcpConnection
	{
        // For separating messages sent over the line
        public const string MessageDelimiter = "\r\n";

		// Indicates whether the connection is still active
		bool IsOpen { get; }

		// IP and port of the connection
		string EndPoint { get; }

		/// <summary>
		/// endPoint holds the IP and port.
		/// </summary>
		Task OpenAsync(string endPoint);

		Task CloseAsync();
	}
}
