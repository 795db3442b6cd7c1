/*
 * Serves eight in-memory output channels over a MercuryRt text-protocol server, which runs on a
 * serial port or over TCP depending on the connection options. StartAsync copies the device
 * configuration into the serializer's configuration, creates the server, attaches its events and
 * stores it in _server; StopAsync detaches, stops and disposes it. Three flags, set by the Enable*
 * methods, control publishing: Flush sends current values, and the first measurement stop or
 * method load after arming publishes one delayed message. The flags are cleared on stop and
 * whenever a client connects or disconnects. Dispose requires StopAsync first and removes the
 * EventNotifier subscriptions made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Devices.Devices.Channels;
using Privenex.Infrastructure;
using MediatR;
using Utility.Messaging;
using Utility.Messaging.Common;
using Utility.Messaging.Protocols.Common;
using Utility.Messaging.Protocols.MercuryRt;
using Utility.Messaging.Serial;
using Utility.Messaging.Tcp;
using Utils.Logger;

namespace Privenex.Domain.Devices.Devices;

internal class MercuryRtOutputDevice : IMercuryRtOutputDeviceInternal
{
    private static readonly ILogger Log = LogManager.GetLogger(typeof(MercuryRtOutputDevice));
    private readonly IMediator _mediator;
    /// <summary>
    /// The same eight instances, named "0" to "7", are created once and kept across stop and
    /// restart.
    /// </summary>
    private readonly IReadOnlyCollection<MemoryOutputChannel> _outputChannels;
    /// <summary>
    /// Null while stopped; stays non-null after the server stops on its own, until StopAsync runs.
    /// </summary>
    private IMessageServer _server;
    /// <summary>
    /// Set only for serial connections and read by GetDeviceInfo.
    /// </summary>
    private string _portName;
    /// <summary>
    /// Each flag below stays false until its Enable* method runs; ResetFlags clears all three
    /// together.
    /// </summary>
    private bool _areValueNotificationsEnabled;
    private bool _isStoppedNotificationEnabled;
    private bool _isLoadedNotificationEnabled;
    private bool _isVerboseLogging;

    public MercuryRtOutputDevice(IMediator mediator)
    {
        _mediator = mediator;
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
        // These subscriptions last until Dispose, so the handlers also run while stopped and must
        // check IsRunning themselves.
        EventNotifier.Subscribe<MeasurementNotification>(OnMeasurementNotification);
        EventNotifier.Subscribe<MethodLoadedNotification>(OnMethodLoadedNotification);
    }

    public void SetVerboseLogging(bool isVerbose)
    {
        // Stored so that StartAsync can apply it to a server created later.
        _isVerboseLogging = isVerbose;
        if (_server is not null)
        {
            // Verbose mode sends raw messages to this class's logger; null turns that logging off.
            _server.RawMessagesLog = isVerbose ? Log : null;
        }
    }

    public string Name => "Mercury RT";
    public string Description => "API";
    /// <summary>
    /// While not running, callers get a new empty list instead of the eight channels.
    /// </summary>
    public IReadOnlyCollection<IOutputChannel> Channels => IsRunning ? _outputChannels : new List<MemoryOutputChannel>();
    public bool IsRunning => _server is not null && _server.IsRunning;
    public bool IsConnectedViaComPort => IsRunning && _server is ComMessageServer;

    public Task StartAsync(IOutputConfiguration configuration)
    {
        if (configuration is not Configurations.MercuryRtConfiguration mercuryConfig)
        {
            throw new ArgumentException($"{nameof(Configurations.MercuryRtConfiguration)} expected.");
        }

        if (IsRunning)
        {
            throw new InvalidOperationException("MercuryRT output is already running.");
        }

        // Reached when the server exists but has stopped by itself; StopAsync must run first to
        // dispose it.
        if (_server is not null)
        {
            throw new InvalidOperationException("Server should be null.");
        }

        var factory = new DefaultMessageSerializerFactory(MessageSerializerType.MercuryRt);
        // This cast is to the serializer's MercuryRtConfiguration, which differs from the
        // Configurations type matched above; its fields are copied one by one.
        var textConfig = (MercuryRtConfiguration)factory.Config;
        textConfig.DecimalPoint = mercuryConfig.DecimalPoint;
        textConfig.UndefinedValue = mercuryConfig.UndefinedValue;
        textConfig.ValueDelimiter = mercuryConfig.ValueDelimiter;
        textConfig.OutputNumberLength = mercuryConfig.NumberLength;
        textConfig.IgnoreWhiteSpaceMessages = mercuryConfig.IgnoreWhiteSpaceMessages;

        // Serial options select a serial server; any other options select TCP.
        var server = ConnectionFactory.CreateServer(
            mercuryConfig.ConnectionOptions is SerialPortOptions ? ConnectionType.Serial : ConnectionType.Tcp,
            factory,
            _mediator,
            EventNotifier.EventAggregator);
        // Handlers are attached before Start, so events raised during Start also reach them.
        server.ErrorOccurred += ServerOnErrorOccurred;
        server.ClientAccepted += ServerOnClientAccepted;
        server.ClientDisconnected += ServerOnClientDisconnected;
        server.Start(mercuryConfig.ConnectionOptions);

        // Assigned only after Start returns, so if Start throws, _server stays null and the device
        // still counts as stopped.
        _server = server;
        // Applies the stored verbosity now that a server exists.
        SetVerboseLogging(_isVerboseLogging);
        // Null for TCP options.
        _portName = (mercuryConfig.ConnectionOptions as SerialPortOptions)?.PortName;
        return Task.CompletedTask;
    }

    public async Task StopAsync()
    {
        // Only a missing server counts as stopped; a server that stopped by itself is still cleaned up.
        if (_server is null)
        {
            throw new InvalidOperationException("MercuryRT output is already stopped.");
        }

        _server.ErrorOccurred -= ServerOnErrorOccurred;
        _server.ClientAccepted -= ServerOnClientAccepted;
        _server.ClientDisconnected -= ServerOnClientDisconnected;
        // A server that has already stopped on its own is disposed without being stopped again.
        if (_server.IsRunning)
        {
            await _server.StopAsync().ConfigureAwait(false);
        }
        _server.Dispose();
        _server = null;
        _portName = null;
        // A later start therefore begins with every notification disarmed.
        ResetFlags();
    }

    public SerialDeviceInfo GetDeviceInfo()
    {
        if (!IsConnectedViaComPort)
        {
            throw new InvalidOperationException("MercuryRT output must be running and connected via a COM port.");
        }

        if (_portName is null)
        {
            throw new InvalidOperationException("Logic error - port name is not set.");
        }

        // The port name serves as both constructor arguments.
        return new ComPortDeviceInfo(_portName, _portName);
    }

    public void Flush()
    {
        // Nothing is published unless the device is running and value notifications have been
        // enabled; Flush does not clear the flag.
        if (!IsRunning || !_areValueNotificationsEnabled)
        {
            return;
        }

        var notification = new MercuryRtRealTimeValuesNotification();
        var values = GetCurrentChannelValues();
        notification.Values.AddRange(values);
        EventNotifier.Publish(notification);
    }

    public IEnumerable<double?> GetCurrentChannelValues()
    {
        // Keeps the channels up to and including the returned index: an index of 2 gives channels
        // 0 to 2, and -1 would give none. Select is deferred, so the values are read when the
        // result is enumerated.
        var lastEnabledChannelIndex = DigitalOutputDevice.GetLastEnabledChannelIndex(_outputChannels);
        var values = _outputChannels.Take(lastEnabledChannelIndex + 1).Select(o => o.LastValue);
        return values;
    }

    public IEnumerable<double?> GetLastKnownValues()
    {
        var lastEnabledChannelIndex = DigitalOutputDevice.GetLastEnabledChannelIndex(_outputChannels);
        // Same range as GetCurrentChannelValues, but it reads LastComputedValue instead of
        // LastValue.
        var values = _outputChannels.Take(lastEnabledChannelIndex + 1).Select(o => o.LastComputedValue);
        return values;
    }

    public void EnableValueNotifications()
    {
        _areValueNotificationsEnabled = true;
    }

    public void EnableStoppedNotification()
    {
        _isStoppedNotificationEnabled = true;
    }

    public void EnableLoadedNotification()
    {
        _isLoadedNotificationEnabled = true;
    }

    private void ResetFlags()
    {
        _areValueNotificationsEnabled = false;
        _isStoppedNotificationEnabled = false;
        _isLoadedNotificationEnabled = false;
    }

    private void ServerOnErrorOccurred(object sender, EventArgs e)
    {
        // The exception is taken from the server, not from the event args; if it is null, nothing
        // is logged or raised.
        if (_server?.ErrorException is not null)
        {
            Log.Error("Error occurred on MercuryRT output.", _server.ErrorException);
            var args = new DeviceNotificationEventArgs(_server.ErrorException.Message,
                NotificationType.Error);
            NotificationOccurred?.Invoke(this, args);
        }
    }

    private void ServerOnClientDisconnected(object sender, ConnectionEventArgs e)
    {
        // A new or lost client invalidates earlier requests, so notifications must be enabled
        // again.
        ResetFlags();
        var message = $"Client {e.ClientOptions} disconnected";
        NotificationOccurred?.Invoke(this, new DeviceNotificationEventArgs(message, NotificationType.Warning));
    }

    private void ServerOnClientAccepted(object sender, ConnectionEventArgs e)
    {
        ResetFlags();
        var message = $"Client {e.ClientOptions} connected";
        NotificationOccurred?.Invoke(this, new DeviceNotificationEventArgs(message, NotificationType.Info));
    }

    public event EventHandler<DeviceNotificationEventArgs> NotificationOccurred;

    private void OnMeasurementNotification(MeasurementNotification notification)
    {
        // Only a stop matters; it disables value publishing even when no stopped notification is
        // armed.
        if (!IsRunning || !notification.IsStopped)
        {
            return;
        }

        _areValueNotificationsEnabled = false;
        if (!_isStoppedNotificationEnabled)
        {
            return;
        }

        // Cleared before publishing, so each arming yields at most one message.
        _isStoppedNotificationEnabled = false;
        // The publish runs on a continuation after 2000 ms that is not awaited, so this handler
        // returns immediately.
        Task.Delay(2000)
            .ContinueWith(t =>
            {
                EventNotifier.Publish(new MercuryRtMeasuringStopped());
                return;
            });
    }

    private void OnMethodLoadedNotification(MethodLoadedNotification notification)
    {
        if (!_isLoadedNotificationEnabled || !IsRunning)
        {
            return;
        }

        // Cleared here, so only one load notification follows each arming.
        _isLoadedNotificationEnabled = false;

        // With RequiresDelay the message is published after 2000 ms, otherwise it is published
        // with no delay.
        var delay = notification.RequiresDelay ? 2000 : 0;
        Task.Delay(delay)
            .ContinueWith(t =>
            {
                EventNotifier.Publish(new MercuryRtProjectLoaded());
                return;
            });
    }

    public void Dispose()
    {
        // A server that stopped on its own still blocks disposal, because _server stays set until
        // StopAsync.
        if (IsRunning || _server is not null)
        {
            throw new InvalidOperationException("MercuryRT output must be stopped before disposing.");
        }

        EventNotifier.Unsubscribe<MeasurementNotification>(OnMeasurementNotification);
        EventNotifier.Unsubscribe<MethodLoadedNotification>(OnMethodLoadedNotification);
    }
}
