/*
 * Exposes measurement values and application events to remote clients through a message server,
 * over TCP (optionally WebSocket) or a serial port. The constructor creates eight fixed memory
 * output channels and subscribes to application notifications, which are republished as API
 * messages only while the server runs. Callers push probe data through UpdateProbes and extended
 * values through UpdateValues. Flush combines that data with the channel values into real-time
 * messages, publishes them and clears the pushed data, so each update is sent at most once. For
 * TCP servers an image stream is started alongside, and its scale factor is applied to probe
 * positions.
 */
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Application.Requests.Api.Dtos;
using Privenex.Application.Requests.Api.Notifications;
using Privenex.Application.Requests.Devices.Notifications;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Devices.Devices.Channels;
using Privenex.Domain.Devices.Devices.NotificationFactories;
using Privenex.Domain.Devices.Devices.Streaming;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Probes;
using Privenex.Infrastructure;
using Utility.Messaging.Common;
using Utility.Messaging.Protocols.JsonApi;
using Utility.Messaging.Protocols.Common;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serial;
using Utility.Messaging.Serializers;
using Utility.Messaging.Tcp;
using Utility.Messaging.Utilities;
using Utils.Logger;

namespace Privenex.Domain.Devices.Devices
{
	public class PrivenexOutputDevice : IValuesOutputDevice, IExtendedOutputDevice, ISerialDetectableOutputDevice
	{
		private static readonly ILogger Log = LogManager.GetLogger(typeof(PrivenexOutputDevice));
		private readonly IMediator _mediator;
		private readonly IReadOnlyCollection<MemoryOutputChannel> _outputChannels;
		private readonly ImageStreaming _imageStreaming;
		/// <summary>
		/// Set from the TCP options on start. When true, client connect and disconnect
		/// notifications are suppressed and probe positions are published on Flush.
		/// </summary>
		private bool _isWebSocket;
		private IMessageServer? _server;
		/// <summary>
		/// Together with _converter and _probes, this holds pushed data that Flush consumes;
		/// ResetValues clears all three after each running flush.
		/// </summary>
		private IReadOnlyDictionary<string, double?[]> _extendedValues;
		private IValueConverter _converter;
		private IReadOnlyCollection<IComputedProbe> _probes;
		/// <summary>
		/// Set only for serial connections and read by GetDeviceInfo; it is cleared on stop.
		/// </summary>
		private string? _portName;
		private bool _isVerboseLogging;

		public PrivenexOutputDevice(IMediator mediator, Func<Common.IDomainApp> domainApp)
		{
			_mediator = mediator;
			// Exactly eight channels named by index; Channels exposes them only while running.
			_outputChannels = new[]
			{
			new MemoryOutputChannel("0"),
			new MemoryOutputChannel("1"),
			new MemoryOutputChannel("2"),
			new MemoryOutputChannel("3"),
			new MemoryOutputChannel("4"),
			new MemoryOutputChannel("5"),
			new MemoryOutputChannel("6"),
			new MemoryOutputChannel("7")
			};

			_imageStreaming = new ImageStreaming(domainApp, Log);
			EventNotifier.Subscribe<MeasurementNotification>(OnMeasurementNotification);
			EventNotifier.Subscribe<MethodLoadedNotification>(OnMethodLoadedNotification);
			EventNotifier.Subscribe<MethodClosedNotification>(OnMethodClosedNotification);
			EventNotifier.Subscribe<RemoteSaveVideoFinished>(OnRemoteSaveVideoFinished);
		}

		public void SetVerboseLogging(bool isVerbose)
		{
			_isVerboseLogging = isVerbose;
			if (_server != null)
				_server.RawMessagesLog = isVerbose ? Log : null;
		}

		public string Name { get; } = "Privenex API";
		public string Description { get; } = "API";

		/// <summary>
		/// While stopped, callers get a new empty list and cannot reach the channels.
		/// </summary>
		public IReadOnlyCollection<IOutputChannel> Channels => IsRunning
			? _outputChannels
			: new List<MemoryOutputChannel>();

		/// <summary>
		/// Matches a non-null server whose own IsRunning is true.
		/// </summary>
		public bool IsRunning => _server is { IsRunning: true };

		public bool IsConnectedViaComPort => IsRunning && _server is ComMessageServer;

		public event EventHandler<DeviceNotificationEventArgs>? NotificationOccurred;

		public Task StartAsync(IOutputConfiguration configuration)
		{
			if (configuration is not PrivenexApiConfiguration config)
				throw new ArgumentException("PrivenexApiConfiguration expected.");

			if (IsRunning)
				throw new InvalidOperationException("Privenex API is already running.");

			// A server that exists but is not running still blocks a new start.
			if (_server != null)
				throw new InvalidOperationException("Server should be null.");

			// IsBinary selects the binary serializer; the text options below apply only when the
			// factory config is a text protocol configuration.
			var serializerType = config.IsBinary
				? MessageSerializerType.Binary
				: MessageSerializerType.Text;

			// Message contracts are resolved from the assembly that holds PrivenexStartTest, so every
			// message type has to live there.
			var resolver = ContractMessageTypeResolver.CreateFromAssemblies(
				Assembly.GetAssembly(typeof(PrivenexStartTest)));

			var serializerFactory = new DefaultMessageSerializerFactory(serializerType, resolver);

			// set text options
			if (serializerFactory.Config is TextProtocolConfiguration textConfig)
			{
				textConfig.IgnoreWhiteSpaceMessages = config.IgnoreWhiteSpaceMessages;
				textConfig.MessageDelimiter = config.MessageDelimiter;
			}

			var connectionType = config.ConnectionOptions is SerialPortOptions
				? ConnectionType.Serial
				: ConnectionType.Tcp;

			// The server is given the mediator and the same event aggregator that EventNotifier
			// exposes.
			var server = ConnectionFactory.CreateServer(connectionType, serializerFactory, _mediator, EventNotifier.EventAggregator);
			server.ErrorOccurred += ServerOnErrorOccurred;

			server.ClientAccepted += ServerOnClientAccepted;
			server.ClientDisconnected += ServerOnClientDisconnected;
			if (config.ConnectionOptions is TcpServerOptions tcpOptions)
			{
				_isWebSocket = tcpOptions.UseWebSocket;
				// The HTML file path is written into the options object passed in, before Start
				// reads it.
				tcpOptions.HttpFilePath = "Api/Privenex4Web.html";
			}
			server.Start(config.ConnectionOptions);
			// _server is assigned only after Start returns, so a start that throws leaves the
			// device stopped.
			_server = server;
			SetVerboseLogging(_isVerboseLogging); // in case the verbose logging is already enabled
			_portName = (config.ConnectionOptions as SerialPortOptions)?.PortName;

			// Image streaming is attempted only for TCP servers.
			if (server is TcpMessageServer tcpServer)
			{
				_imageStreaming.TryStartImageStreaming(tcpServer, config.StreamingOptions);
			}

			return Task.CompletedTask;
		}

		public async Task StopAsync()
		{
			if (!IsRunning || _server == null)
				throw new InvalidOperationException("Privenex API is already stopped.");

			// Streaming is stopped first, while the server it was started on is still alive.
			await _imageStreaming.TryStopImageStreaming().ConfigureAwait(false);

			// Handlers are detached before the server stops, so events raised during shutdown are
			// not forwarded as notifications.
			_server.ErrorOccurred -= ServerOnErrorOccurred;
			_server.ClientAccepted -= ServerOnClientAccepted;
			_server.ClientDisconnected -= ServerOnClientDisconnected;
			await _server.StopAsync().ConfigureAwait(false);
			_server.Dispose();
			_server = null;
			_portName = null;
		}

		public void UpdateProbes(IValueConverter converter, IReadOnlyCollection<IComputedProbe> probes)
		{
			_converter = converter;
			_probes = probes;
		}

		public void UpdateValues(IReadOnlyDictionary<string, double?[]> extendedValues)
		{
			_extendedValues = extendedValues;
		}

		public void ResetValues()
		{
			_extendedValues = null;
			_converter = null;
			_probes = null;
		}

		public SerialDeviceInfo GetDeviceInfo()
		{
			if (!IsConnectedViaComPort)
				throw new InvalidOperationException("Privenex API must be running and connected via a COM port.");
			if (_portName == null)
				throw new InvalidOperationException("Logic error - port name is not set.");

			// we must return the port name
			return new ComPortDeviceInfo(_portName, _portName);
		}

		public void Flush()
		{
			// Nothing is published while stopped, and pushed values are kept until a flush made
			// while running.
			if (!IsRunning)
				return;

			var rtValues = new PrivenexRealTimeValues(GetCurrentChannelValues());
			var rtValuesExt = new PrivenexRealTimeValuesExt(rtValues.Values, _extendedValues);
			// Probe positions go out only to WebSocket clients, and only when UpdateProbes has
			// supplied both a converter and probes since the last flush. They are scaled by the
			// image scale factor and also carry the channel values.
			if (_isWebSocket && _converter != null && _probes != null)
			{
				var positions = PrivenexNotificationFactory.CreateProbePositionsNotification(_converter, _probes);
				var factor = _imageStreaming.GetImageScaleFactor();
				positions.ScalePosition(factor);
				positions.Values.AddRange(rtValues.Values);
				EventNotifier.Publish(positions);
			}
			EventNotifier.Publish(rtValues);
			EventNotifier.Publish(rtValuesExt);
			// Clears extended values and probe data, so the next Flush sends them only if they are
			// updated again.
			ResetValues();
		}

		public IEnumerable<double?> GetCurrentChannelValues()
		{
			// Takes channels up to and including the index returned by
			// DigitalOutputDevice.GetLastEnabledChannelIndex. For example, a result of 2 yields
			// channels 0, 1 and 2, and a result of -1 yields none.
			var lastIndex = DigitalOutputDevice.GetLastEnabledChannelIndex(_outputChannels);
			return _outputChannels
				.Take(lastIndex + 1)
				.Select(o => o.LastValue);
		}

		/// <summary>
		/// Covers the same channel range as GetCurrentChannelValues, but yields LastComputedValue
		/// instead of LastValue.
		/// </summary>
		public IEnumerable<double?> GetLastKnownValues()
		{
			var lastIndex = DigitalOutputDevice.GetLastEnabledChannelIndex(_outputChannels);
			return _outputChannels
				.Take(lastIndex + 1)
				.Select(o => o.LastComputedValue);
		}

		private void ServerOnErrorOccurred(object? sender, EventArgs e)
		{
			if (_server?.ErrorException != null)
			{
				Log.Error("Error occurred on Privenex API.", _server.ErrorException);
				var notificationArgs = new DeviceNotificationEventArgs(_server.ErrorException.Message, NotificationType.Error);
				NotificationOccurred?.Invoke(this, notificationArgs);
			}
		}

		/// <summary>
		/// Connection messages are raised only for connections that are not WebSocket.
		/// </summary>
		private void ServerOnClientAccepted(object? sender, ConnectionEventArgs e)
		{
			// notification in HTML site
			if (_isWebSocket)
				return;

			var message = $"Client {e.ClientOptions} connected";
			NotificationOccurred?.Invoke(this, new DeviceNotificationEventArgs(message, NotificationType.Info));
		}

		private void ServerOnClientDisconnected(object? sender, ConnectionEventArgs e)
		{
			// notification in HTML site
			if (_isWebSocket)
				return;

			var message = $"Client {e.ClientOptions} disconnected";
			NotificationOccurred?.Invoke(this, new DeviceNotificationEventArgs(message, NotificationType.Warning));
		}

		/// <summary>
		/// For realtime measurements, Started maps to a test-started message and a stop maps to a
		/// test-stopped message. A non-realtime measurement that stops maps to a data-computed
		/// message. Any other state publishes nothing.
		/// </summary>
		private void OnMeasurementNotification(MeasurementNotification notification)
		{
			if (!IsRunning)
				return;

			if (notification.IsRealtimeMeasurement)
			{
				if (notification.Status == MeasurementStatusType.Started) // started
				{
					EventNotifier.Publish(new PrivenexTestStarted());
					return;
				}

				if (notification.IsStopped) // stopped
				{
					EventNotifier.Publish(new PrivenexTestStopped());
					return;
				}
			}
			else if (notification != null
				&& !notification.IsRealtimeMeasurement
				&& notification.IsStopped
				)
			{
				EventNotifier.Publish(new PrivenexDataComputed());
			}
		}

		/// <summary>
		/// Like the other event handlers, this republishes only while running; events that arrive
		/// while stopped are dropped.
		/// </summary>
		private void OnMethodLoadedNotification(MethodLoadedNotification notification)
		{
			if (!IsRunning)
				return;

			EventNotifier.Publish(new PrivenexMethodLoaded());
		}

		private void OnMethodClosedNotification(MethodClosedNotification notification)
		{
			if (!IsRunning)
				return;

			EventNotifier.Publish(new PrivenexMethodClosed());
		}

		private void OnRemoteSaveVideoFinished(RemoteSaveVideoFinished message)
		{
			if (!IsRunning)
				return;

			EventNotifier.Publish(new PrivenexRemoteSaveVideoFinished());
		}

		public void Dispose()
		{
			// After the server is released, the measurement and method handlers subscribed in the
			// constructor are removed.
			if (IsRunning || _server != null)
				throw new InvalidOperationException("Privenex API must be stopped before disposing.");

			EventNotifier.Unsubscribe<MeasurementNotification>(OnMeasurementNotification);
			EventNotifier.Unsubscribe<MethodLoadedNotification>(OnMethodLoadedNotification);
			EventNotifier.Unsubscribe<MethodClosedNotification>(OnMethodClosedNotification);
		}
	}

	/// <summary>
	/// Reports the port name as the device name and as the port, with the COM port detection type.
	/// </summary>
	public class ComPortDeviceInfo : SerialDeviceInfo
	{
		public ComPortDeviceInfo(string name, string portName) : base(name, DetectionDeviceType.ComPortDevice, portName)
		{
		}
	}
}
