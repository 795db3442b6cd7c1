/*
 * Reads digital values from a device over a serial port or a TCP link. StartAsync checks the
 * configuration, builds a generic text serializer from its number formatting options, connects a
 * message client and subscribes to real-time value notifications. The values in those
 * notifications are written into the channels by position. The device counts as running only while
 * a client exists and reports itself connected. A server disconnect stops the device and raises a
 * warning notification, and client errors are logged and raised as error notifications; StopAsync
 * must run before Dispose, which otherwise throws.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Devices.Devices.Channels;
using Privenex.Infrastructure;
using MoreLinq;
using Utility.Messaging.Common;
using Utility.Messaging.Protocols.Common;
using Utility.Messaging.Protocols.Generic;
using Utility.Messaging.Serial;
using Utility.Messaging.Serializers;
using Utility.Messaging.Tcp;
using Utility.Messaging.Utilities;
using Utils.Logger;

namespace Privenex.Domain.Devices.Devices
{
	public class DigitalInputDevice : IInputDevice
	{
		private static readonly ILogger Log = LogManager.GetLogger(typeof(DigitalInputDevice));
		/// <summary>
		/// Starts empty so Channels is never null before the first start; it is replaced only when
		/// the configured value count changes, so channel objects survive restarts that use the
		/// same count.
		/// </summary>
		private InputChannel[] _channels = Array.Empty<InputChannel>();
		private IMessageClient? _client;
		/// <summary>
		/// Remembered so the setting can be applied to a client created later; StartAsync reapplies
		/// it after connecting.
		/// </summary>
		private bool _isVerboseLogging;

		/// <summary>
		/// When verbose, raw messages are logged through the class logger; passing null turns that
		/// off. With no client, only the flag is stored.
		/// </summary>
		public void SetVerboseLogging(bool isVerbose)
		{
			_isVerboseLogging = isVerbose;
			if (_client != null)
				_client.GetProcessor().RawMessagesLog = isVerbose ? Log : null;
		}


		public string Name { get; } = "Digital Input";


		public IReadOnlyCollection<IInputChannel> Channels => _channels;
		public bool IsAnalog => false;

		public bool IsRunning => _client != null && _client.IsConnected;

		public event EventHandler<DeviceNotificationEventArgs>? NotificationOccurred;

		public async Task StartAsync(IInputConfiguration configuration)
		{
			if (configuration == null)
				throw new ArgumentNullException(nameof(configuration));

			if (configuration is not DigitalInputConfiguration digitalConfig)
				throw new ArgumentException("DigitalInputConfiguration expected");

			if (IsRunning)
				throw new InvalidOperationException("Digital input is already running.");

			var serializerConfig = new DefaultMessageSerializerFactory(MessageSerializerType.Generic, null);

			// set text options
			var textConfig = (GenericTextConfiguration) serializerConfig.Config;
			textConfig.DecimalPoint = digitalConfig.DecimalPoint;
			textConfig.UndefinedValue = digitalConfig.UndefinedValue;
			textConfig.ValueDelimiter = digitalConfig.ValueDelimiter;
			textConfig.OutputNumberLength = digitalConfig.NumberLength;
			textConfig.IgnoreWhiteSpaceMessages = digitalConfig.IgnoreWhiteSpaceMessages;
			textConfig.MessagePrefix = digitalConfig.MessagePrefix;

			// Any connection options other than serial port options are treated as TCP.
			var connectionType = digitalConfig.ConnectionOptions is SerialPortOptions
				? ConnectionType.Serial
				: ConnectionType.Tcp;

			var client = ConnectionFactory.CreateClient(connectionType, serializerConfig);
			client.ServerDisconnected += ClientOnServerDisconnected;
			client.ErrorOccurred += ClientOnErrorOccurred;
			await client.ConnectAsync(digitalConfig.ConnectionOptions).ConfigureAwait(false);

			client.GetProcessor().SubscribeMessageType<GenericRealTimeValuesNotification>(OnReceivedValues);
			// _client is assigned only after ConnectAsync returns, so a connect that throws leaves
			// IsRunning unchanged.
			_client = client;

			// initialize channels
			if (_channels.Length != digitalConfig.ValueCount)
			{
				var newChannels = new InputChannel[digitalConfig.ValueCount];
				for (int i = 0; i < newChannels.Length; i++)
				{
					newChannels[i] = new InputChannel(i.ToString());
				}

				_channels = newChannels;
			}

			SetVerboseLogging(_isVerboseLogging);
		}

		public Task StopAsync()
		{
			Stop();
			return Task.CompletedTask;
		}

		private void Stop()
		{
			// Throws when not running, and that includes a client that exists but is no longer
			// connected.
			if (!IsRunning || _client == null)
				throw new InvalidOperationException("Digital input is not running.");

			// Channel values are reset before the client is released, so readers do not see values
			// left from the stopped session.
			Channels.ForEach(ch => ch.ResetValue());
			_client.ServerDisconnected -= ClientOnServerDisconnected;
			_client.ErrorOccurred -= ClientOnErrorOccurred;
			_client.Dispose();
			_client = null;
			EventNotifier.EventAggregator.UnsubscribeMessageType<GenericRealTimeValuesNotification>(OnReceivedValues);
		}

		public void ReadChannels()
		{
		}

		/// <summary>
		/// Values map to channels by index, and values beyond the channel count are dropped. For
		/// example, 5 values with 3 channels update only channels 0 to 2. Fewer values than
		/// channels leave the remaining channels unchanged.
		/// </summary>
		private void OnReceivedValues(GenericRealTimeValuesNotification notification)
		{
			for (int i = 0; i < notification.Values.Count; i++)
			{
				if (i >= _channels.Length)
					return; // not enough channels

				_channels[i].LastValue = notification.Values[i];
			}
		}


		private void ClientOnServerDisconnected(object? sender, EventArgs e)
		{
			Log.Warn("Server closed the connection.");

			// The client is released before listeners are notified.
			Stop();
			NotificationOccurred?.Invoke(this, new DeviceNotificationEventArgs("Input device closed the connection.", NotificationType.Warning));
		}

		private void ClientOnErrorOccurred(object? sender, EventArgs e)
		{
			// Only errors that the client exposes as an exception are logged and reported; other
			// error events are ignored.
			if (_client?.ErrorException != null)
			{
				Log.Error("Error occurred on Digital input.", _client.ErrorException);
				NotificationOccurred?.Invoke(this, new DeviceNotificationEventArgs(_client.ErrorException.Message, NotificationType.Error));
			}
		}

		public void Dispose()
		{
			// Dispose only checks state; StopAsync must already have released the client.
			if (IsRunning || _client != null)
				throw new InvalidOperationException("Digital input must be stopped before disposing.");
		}
	}
}
