/*
 * Provides a WPF window for trying out a messaging server: it loads a contract assembly, lists the
 * message types found in it, builds a default instance of the selected type for editing, and sends
 * it over a TCP client. A successful assembly load fills the shared _resolver and
 * _serializerFactory, which connecting and sending both need, so the assembly has to be loaded
 * before Connect can succeed. Replies, server events and send failures all land in
 * TheReceivedMessageObject. Logging goes to the window's info text box through a logger factory
 * installed in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MediatR;
using Prism.Commands;
using Prism.Events;
using Utility.Messaging.Common;
using Utility.Messaging.Protocols.Common;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;
using Utility.Messaging.Serial;
using Utility.Messaging.Tcp;
using Utility.Messaging.Utilities;
using Utils.Logger;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace ApiClient.UI
{
    /// <summary>
    /// Main window.
    /// </summary>
    public sealed partial class MainWindow : Window, INotifyPropertyChanged, IDisposable
    {
        #region Fields

        private bool _isDisposed;
        /// <summary>
        /// Set to null on Closing, and every use goes through ?., so client callbacks that arrive
        /// while the window closes stop writing to the log control.
        /// </summary>
        private ILogger _clientLog;

        /// <summary>
        /// Cleared at the start of every LoadAssemblyFile and set only after the message list is
        /// built, so null means no usable assembly is loaded; Connect, CanSendMessage and
        /// SetMessageToSend all check it.
        /// </summary>
        MessageTypeResolver _resolver;
        /// <summary>
        /// Not reset by LoadAssemblyFile, so after a failed reload it still refers to the previous
        /// resolver until a later load succeeds.
        /// </summary>
        IMessageSerializerFactory _serializerFactory;

        /// <summary>
        /// Non-null only from a successful Connect until Disconnect or Dispose; IsConnected and the
        /// send path read it.
        /// </summary>
        IMessageClient _client;

        bool _isLoggingPostponed;

        #endregion

        #region Construction

        /// <summary>
        /// Constructs a new instance of the Window.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // The lambda reads IsLoggingPostponed on each call, not once, and the factory is
            // installed before the two GetLogger calls below request their loggers.
            LogManager.SetLoggerFactory(new ControlLoggerFactory(this.TheInfoMessagesText, () => this.IsLoggingPostponed));

            this.Log = LogManager.GetLogger(typeof(MainWindow));
            _clientLog = LogManager.GetLogger(typeof(IMessageClient));

            Closing += (_, _) => _clientLog = null;
            Closed += (_, _) => Dispose();
        }

        #endregion

        #region Contained App Controls

        /// <summary>
        /// Gets the logger associated with the user interface log.
        /// </summary>
        public ILogger Log { get; }

        /// <summary>
        /// CanConnect is raised too because it depends on the address; the ordinal comparison means
        /// only an exact text change notifies.
        /// </summary>
        public string TheServerAddress
        {
            get => _serverAddress;
            set
            {
                if (string.Equals(_serverAddress, value, StringComparison.Ordinal))
                    return;
                _serverAddress = value;
                OnPropertyChanged(nameof(CanConnect));
                OnPropertyChanged(nameof(TheServerAddress));
            }
        }
        string _serverAddress = "localhost";

        /// <summary>
        /// Only its own notification is raised, because CanConnect does not depend on the port; the
        /// value is read only when Connect builds its options.
        /// </summary>
        public int TheServerPort
        {
            get => _serverPort;
            set
            {
                if (_serverPort == value)
                    return;
                _serverPort = value;
                OnPropertyChanged(nameof(TheServerPort));
            }
        }
        int _serverPort = 1595;

        bool IsConnected => _client?.IsConnected ?? false;

        /// <summary>
        /// The toggle message goes to both the UI logger and the client logger; the client logger
        /// may already be null while the window closes.
        /// </summary>
        public bool IsLoggingPostponed
        {
            get => _isLoggingPostponed;
            set
            {
                if (_isLoggingPostponed == value)
                    return;
                _isLoggingPostponed = value;
                OnPropertyChanged(nameof(IsLoggingPostponed));

                var message = value ? "Logging postponed." : "Logging re-enabled.";
                Log.Info(message);
                _clientLog?.Info(message);
            }
        }

        /// <summary>
        /// Read only when Connect builds TcpClientOptions, so changing it affects the next
        /// connection, not the current one.
        /// </summary>
        public bool UseDatagrams
        {
            get => _useDatagrams;
            set
            {
                if (_useDatagrams == value)
                    return;
                _useDatagrams = value;
                OnPropertyChanged(nameof(UseDatagrams));
            }
        }

        bool _useDatagrams;

        /// <summary>
        /// ReloadAssemblyCommand is re-announced because its getter builds a new command on each
        /// read; CanReloadAssembly and CanConnect both test this path for non-blank text.
        /// </summary>
        public string TheAssemblyFilePath
        {
            get => _assemblyFile;
            set
            {
                if (string.Equals(_assemblyFile, value, StringComparison.Ordinal))
                    return;
                _assemblyFile = value;
                OnPropertyChanged(nameof(ReloadAssemblyCommand));
                OnPropertyChanged(nameof(CanReloadAssembly));
                OnPropertyChanged(nameof(CanConnect));
                OnPropertyChanged(nameof(TheAssemblyFilePath));
            }
        }
        string _assemblyFile;

        public IReadOnlyList<MessageViewModel> TheMessageList
        {
            get => _messageList;
            private set
            {
                if (Equals(TheMessageList, value))
                    return;
                _messageList = value;
                OnPropertyChanged(nameof(TheMessageList));
            }
        }
        IReadOnlyList<MessageViewModel> _messageList;

        /// <summary>
        /// The notification for this property, raised last, makes OnPropertyChanged call
        /// SetMessageToSend, which builds the instance that TheSelectedMessageObject holds.
        /// </summary>
        public MessageViewModel TheSelectedMessageViewModel
        {
            get => _selectedMessageViewModel;
            set
            {
                if (Equals(_selectedMessageViewModel, value))
                    return;
                _selectedMessageViewModel = value;
                OnPropertyChanged(nameof(CanSendMessage));
                OnPropertyChanged(nameof(CanRegisterEvent));
                OnPropertyChanged(nameof(TheSelectedMessageViewModel));
            }
        }
        MessageViewModel _selectedMessageViewModel;

        public object TheSelectedMessageObject
        {
            get => _selectedMessageObject;
            set
            {
                if (Equals(_selectedMessageObject, value))
                    return;
                _selectedMessageObject = value;
                OnPropertyChanged(nameof(CanSendMessage));
                OnPropertyChanged(nameof(TheSelectedMessageObject));
            }
        }
        object _selectedMessageObject;

        /// <summary>
        /// Holds a query reply, the latest server event, null after a command, or the exception
        /// from a failed send.
        /// </summary>
        public object TheReceivedMessageObject
        {
            get => _receivedMessageObject;
            set
            {
                if (Equals(_receivedMessageObject, value))
                    return;
                _receivedMessageObject = value;
                OnPropertyChanged(nameof(TheReceivedMessageObject));
            }
        }
        object _receivedMessageObject;

        #endregion

        #region End User Action Handlers

        /// <summary>
        /// Each read creates a new DelegateCommand; ObservesCanExecute re-evaluates
        /// CanReloadAssembly when this window raises PropertyChanged for that name.
        /// </summary>
        public ICommand ReloadAssemblyCommand => new DelegateCommand(OnReloadAssembly).ObservesCanExecute(() => CanReloadAssembly);
        private bool CanReloadAssembly => !string.IsNullOrWhiteSpace(TheAssemblyFilePath);

        public DelegateCommand<bool?> ConnectedCommand => new DelegateCommand<bool?>(OnConnectOrDisconnectCommand).ObservesCanExecute(() => CanConnect);
        /// <summary>
        /// IsConnectingOrDisconnecting is included so the button stays disabled while an operation
        /// runs, which blocks a second Connect before _client is set.
        /// </summary>
        private bool CanConnect => !string.IsNullOrWhiteSpace(TheServerAddress) && CanReloadAssembly && !IsConnectingOrDisconnecting;

        bool IsConnectingOrDisconnecting
        {
            get => _isCommandInProgress;
            set
            {
                if (_isCommandInProgress == value)
                    return;
                _isCommandInProgress = value;
                OnPropertyChanged(nameof(CanConnect));
                OnPropertyChanged(nameof(IsConnectingOrDisconnecting));
            }
        }
        bool _isCommandInProgress;

        /// <summary>
        /// Connect is async void, so the finally block runs as soon as Connect reaches its first
        /// await, not when the connection finishes; the wait cursor only covers the synchronous
        /// part, and Connect clears the busy flag itself when it finishes.
        /// </summary>
        void OnConnectOrDisconnectCommand(bool? connectNotDisconnect)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            IsConnectingOrDisconnecting = true;
            try
            {
                // Only an explicit true connects; false and null both disconnect.
                if (connectNotDisconnect == true)
                    Connect();
                else
                    Disconnect();
            }
            finally
            {
                Mouse.OverrideCursor = null;
                // Disconnect is synchronous, so it is finished here; after a connect the flag is
                // left for Connect's own finally to clear.
                if (connectNotDisconnect != true)
                    IsConnectingOrDisconnecting = false;
            }
        }

        private async void Connect()
        {
            try
            {
                // Because Connect is async void, these exceptions do not reach the caller's try
                // block; the finally below still clears the busy flag.
                if (_client != null)
                    throw new InvalidOperationException("Client is already connected.");

                if (_resolver == null || _serializerFactory == null)
                    throw new InvalidOperationException("Messaging assembly must be loaded at this point.");

                string connectionName = $"'{TheServerAddress}:{TheServerPort}'";

                Log.Info($"Connecting to {connectionName}...");

                var client = ConnectionFactory.CreateClient(ConnectionType.Tcp, _serializerFactory, 5000, 5500);

                // The hard cast assumes the client was created with a text protocol configuration,
                // whose settings are logged for diagnosis.
                var textConfig = (TextProtocolConfiguration)client.Config;
                Log.Info($"IgnoreWhiteSpaceMessages = {textConfig.IgnoreWhiteSpaceMessages}");
                Log.Info($"MessageDelimiter = {textConfig.MessageDelimiter}");

                try
                {
                    var options = new TcpClientOptions(TheServerAddress, TheServerPort, UseDatagrams);
                    await client.ConnectAsync(options, CancellationToken.None);
                    // Server event subscriptions are added on the client's processor only after
                    // the connection is up.
                    RegisterForEventNotifications(_resolver, client.GetProcessor(), register: true);

                    client.GetProcessor().RawMessagesLog = _clientLog;
                }
                catch (Exception e)
                {
                    // On failure the client is disposed and _client stays null, so another attempt
                    // is allowed; the return still runs the outer finally.
                    client.Dispose();
                    Log.Error($"Failed to connected to {connectionName}.", e);
                    TheConnectionButton.IsChecked = false;
                    return;
                }

                // These handlers are attached only after a successful connect. An error tears the
                // connection down through Disconnect, while a server disconnect is only logged and
                // leaves _client set.
                client.ErrorOccurred += (_, _) =>
                {
                    _clientLog?.Error("Client error occurred.", client.ErrorException);

                    Disconnect();
                };

                client.ServerDisconnected += (_, _) =>
                {
                    _clientLog?.Warn("Server disconnected");
                };

                // _client is assigned last, so IsConnected turns true only for a fully set-up
                // client; CanSendMessage is raised because it reads IsConnected.
                _client = client;
                OnPropertyChanged(nameof(CanSendMessage));
                TheConnectionButton.IsChecked = true;

                Log.Info($"Connected to {connectionName}.");
            }
            finally
            {
                IsConnectingOrDisconnecting = false;
            }
        }

        /// <summary>
        /// Registers or unregister to pub-sub events sent by the server.
        /// </summary>
        private void RegisterForEventNotifications(IMessageTypeResolver resolver, IEventAggregator eventAggregator, bool register)
        {
            // Only types that MessageTypeScanner classifies as events are touched, and the same
            // resolver list is walked both ways, so unsubscribing mirrors subscribing. The
            // UIThread option delivers events on the thread that may update the property grid.
            foreach (var messageType in resolver.MessageTypes)
                if (MessageTypeScanner.GetMessageType(messageType) == MessageKind.Event)
                {
                    if (register)
                        eventAggregator.SubscribeMessageType(messageType, OnEventMessageReceived, ThreadOption.UIThread, false);
                    else
                        eventAggregator.UnsubscribeMessageType(messageType, OnEventMessageReceived);
                }
        }

        /// <summary>
        /// Assigns a pub-sub event sent by the server to the Received Message property.
        /// </summary>
        private void OnEventMessageReceived(MediatR.INotification notification)
        {
            // A server event replaces whatever is shown, including an earlier query reply.
            TheReceivedMessageObject = notification;
            ExpandIEnumerableProperties(TheReceivedPg);
        }

        private void Disconnect()
        {
            // Unsubscribing walks the same resolver types used when subscribing; without a
            // resolver the subscriptions end when the client is disposed.
            if (_client == null)
                throw new InvalidOperationException("Client must be connected.");

            // The resolver can be null when an assembly reload started or failed after connecting.
            if (_resolver != null)
                RegisterForEventNotifications(_resolver, _client.GetProcessor(), register: false);

            _client?.Dispose();
            _client = null;
            OnPropertyChanged(nameof(CanSendMessage));
            // The button is unchecked in code so it matches the state when Disconnect is reached
            // from the error handler and not from a click.
            TheConnectionButton.IsChecked = false;

            Log.Info("Client disconnected.");
        }

        private void OnReloadAssembly()
        {
            // LoadAssemblyFile clears the path before loading, so the current value is passed in
            // first.
            LoadAssemblyFile(TheAssemblyFilePath ?? throw new InvalidOperationException("Messaging assembly file must be specified."));
        }

        public ICommand SendMessageCommand => new DelegateCommand(OnSendMessage).ObservesCanExecute(() => CanSendMessage);
        /// <summary>
        /// Requires a connection, a loaded resolver and a built instance, and only Command, Query
        /// or Event kinds qualify, so Other is never sent through the command.
        /// </summary>
        private bool CanSendMessage => IsConnected && _resolver != null && TheSelectedMessageObject != null && TheSelectedMessageViewModel != null && (TheSelectedMessageViewModel.Kind == MessageKind.Command || TheSelectedMessageViewModel.Kind == MessageKind.Query || TheSelectedMessageViewModel.Kind == MessageKind.Event);

        /// <summary>
        /// Decides whether an Event send subscribes (true) or removes the subscription (false); it
        /// is used only through RemoveRegistration = !RegisterEvent.
        /// </summary>
        public bool RegisterEvent
        {
            get => _registerEvent;
            set
            {
                if (_registerEvent == value)
                    return;
                _registerEvent = value;
                OnPropertyChanged(nameof(RegisterEvent));
            }
        }
        bool _registerEvent = true;

        public bool CanRegisterEvent => TheSelectedMessageViewModel != null && TheSelectedMessageViewModel.Kind == MessageKind.Event;

        /// <summary>
        /// Sends a MediatR or data message to the server.
        /// </summary>
        private async void OnSendMessage()
        {
            // This guard throws before the try, so it is not caught by the handlers below.
            if (_client == null || TheSelectedMessageViewModel == null || TheSelectedMessageObject == null)
                throw new InvalidOperationException("Client must be connected and message selected.");

            Mouse.OverrideCursor = Cursors.Wait;

            var mediator = _client.GetProcessor();

            try
            {
                switch (TheSelectedMessageViewModel.Kind)
                {
                    case MessageKind.Command:
                        // A command gets no reply, so the received view is cleared.
                        await mediator.Send((IRequest)TheSelectedMessageObject);
                        TheReceivedMessageObject = null;

                        Log.Info($"Command {TheSelectedMessageObject} executed fine.");
                        break;

                    case MessageKind.Query:
                        // The untyped Send(object) overload carries a query of any response type
                        // and returns its reply as an object.
                        TheReceivedMessageObject = await mediator.Send(TheSelectedMessageObject);
                        ExpandIEnumerableProperties(TheReceivedPg);

                        Log.Info($"Query {TheSelectedMessageObject} executed fine.");
                        break;

                    case MessageKind.Event:
                        {
                            // The runtime type of the edited instance selects which server event
                            // to subscribe to.
                            var eventType = ((INotification)TheSelectedMessageObject).GetType();
                            var command = _client.GetProcessor().TryCreateServerEventSubscriptionCommand(eventType);

                            // A null command means the processor could not build a subscription
                            // for this type; nothing is sent.
                            if (command == null)
                            {
                                Log.Error("Failed to create event subscription command for type " + eventType.Name + ".");
                                break;
                            }

                            command.RemoveRegistration = !RegisterEvent;
                            await mediator.Send((IRequest)command, CancellationToken.None);

                            Log.Info($"Event {TheSelectedMessageObject} registered={RegisterEvent} on the server.");
                            break;
                        }

                    // Thrown inside the try, so the general catch logs it and shows the exception
                    // in the received grid.
                    case MessageKind.Other:
                        throw new NotSupportedException("Data objects (request queries) are not supported by the client.");

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (CommunicationException e)
            {
                Log.Error($"SERVER ERROR [{e.Code}; tn={e.TransactionNumber}]: {e.Message}");
                TheReceivedMessageObject = e;
            }
            catch (Exception e)
            {
                Log.Error($"Failed to send message '{TheSelectedMessageViewModel}'.", e);
                TheReceivedMessageObject = e;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        #endregion

        #region Assembly Reflecting

        /// <summary>
        /// State is reset before loading, so a failed load leaves no list, no resolver, no
        /// selection and a null path. The null path turns CanConnect and CanReloadAssembly false,
        /// and clearing the selection also clears the selected object through SetMessageToSend.
        /// </summary>
        public void LoadAssemblyFile(string filePath)
        {
            if (filePath is null)
                throw new ArgumentNullException(nameof(filePath));

            TheAssemblyFilePath = null;
            _resolver = null;
            TheMessageList = null;
            TheSelectedMessageViewModel = null;

            Log.Info($"Loading assembly '{filePath}'...");

            try
            {
                var asm = Assembly.LoadFrom(filePath);
                Log.Info($"Assembly `{asm.Location}` Version={asm.GetName().Version} loaded.");

                try
                {
                    var resolver = ContractMessageTypeResolver.CreateFromAssemblies(asm);

                    // Sorted by the Kind enum value, then by name, so messages of the same kind
                    // group together in alphabetical order.
                    var messages = resolver.MessageNames
                        .Select(messageName => new MessageViewModel(messageName, resolver.GetMessageType(messageName)))
                        .OrderBy(m => m.Kind)
                        .ThenBy(m => m.Name)
                        .ToList();

                    TheMessageList = messages;
                    _resolver = resolver;

                    _serializerFactory = new DefaultMessageSerializerFactory(MessageSerializerType.Text, _resolver);

                    // The path is set last, so CanConnect turns true only after the resolver and
                    // serializer factory exist.
                    TheAssemblyFilePath = filePath;

                    ScrollToRight(TheAssemblyFilePathControl);

                    Log.Info("Resolver created.");
                }
                catch (Exception e)
                {
                    Log.Error($"Failed to resolve types in assembly '{asm.Location}'.", e);

                    // The first dotted segment of the missing type's name is used as an
                    // assembly-name filter; for a type named "Contracts.Orders.PlaceOrder" it is
                    // "Contracts", which as a substring match also lists "MyContracts.Extra".
                    if (e is TypeLoadException typeLoadException)
                    {
                        var requiredAssemblyName = typeLoadException.TypeName.Split('.')[0];
                        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                        {
                            var assemblyName = assembly.GetName();
                            if (assemblyName.Name.Contains(requiredAssemblyName))
                                Log.Info($"Failing Assembly: `{assembly.Location}` {assemblyName.Version}");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error($"Failed to load assembly '{filePath}'.", e);
            }
        }

        /// <summary>
        /// Puts the caret after the last character and scrolls to the right edge of that
        /// character's rectangle, so a long path shows its file name; empty text gives caret index
        /// 0.
        /// </summary>
        static void ScrollToRight(TextBox box)
        {
            box.CaretIndex = box.Text.Length;
            var rect = box.GetRectFromCharacterIndex(box.CaretIndex);
            box.ScrollToHorizontalOffset(rect.Right);
        }

        /// <summary>
        /// Called from OnPropertyChanged whenever the selected view model changes. On failure,
        /// clearing the selection calls back into this method with null, which also clears the
        /// selected object.
        /// </summary>
        private void SetMessageToSend(MessageViewModel message)
        {
            if (message == null)
            {
                TheSelectedMessageObject = null;
                return;
            }

            try
            {
                var defaultMessage = message.CreateDefaultMessage(_resolver ?? throw new InvalidOperationException("Messaging assembly must be loaded."));
                TheSelectedMessageObject = defaultMessage;
                ExpandIEnumerableProperties(TheSelectedPg);

                var json = GetJsonMessage(defaultMessage, _serializerFactory ?? throw new InvalidOperationException("Messaging assembly must be loaded."));
                Log.Info("EXAMPLE: " + json);
            }
            catch (Exception e)
            {
                TheSelectedMessageViewModel = null;
                Log.Error($"Failed to create instance of the '{message.Name}' message.", e);
            }
        }

        /// <summary>
        /// Writes the message through a serializer into memory, rewinds, reads it back as text and
        /// trims trailing CR and LF; the transaction number is null because the text is only a
        /// logged example.
        /// </summary>
        static string GetJsonMessage(object msg, IMessageSerializerFactory factory)
        {
            using var memory = new MemoryStream();
            using var serializer = factory.Create(memory, null);

            serializer.Write(new SerializationMessage(transactionNumber: null, obj: msg));
            memory.Position = 0;

            using var reader = new StreamReader(memory);
            return reader.ReadToEnd().TrimEnd('\r', '\n');
        }

        /// <summary>
        /// String properties are expanded too, since string implements IEnumerable.
        /// </summary>
        private static void ExpandIEnumerableProperties(PropertyGrid pg)
        {
            foreach (PropertyItem property in pg.Properties)
            {
                if (typeof(System.Collections.IEnumerable).IsAssignableFrom(property.PropertyType))
                    property.IsExpanded = true;
            }
        }

        #endregion

        #region Dragging and Dropping Files

        /// <summary>
        /// Only a single file ending in .dll or .exe, compared case-insensitively, keeps the
        /// default effect; anything else gets None. The event is marked handled so the effect set
        /// here is the one used.
        /// </summary>
        private void AssemblyFile_OnPreviewDragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;

            var fileName = GetFileNameFromDrop(e);
            if (fileName != null)
            {
                var extension = Path.GetExtension(fileName).ToLowerInvariant();
                if (extension is ".dll" or ".exe")
                    return;
            }
            e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// The drop does not check the extension; any single file goes to LoadAssemblyFile, whose
        /// catch logs a load failure.
        /// </summary>
        private void AssemblyFile_OnPreviewDrop(object sender, DragEventArgs e)
        {
            var fileName = GetFileNameFromDrop(e);
            if (fileName != null)
                LoadAssemblyFile(fileName);
            else
                Log.Info("Drag and drop a single .NET assembly file.");
        }

        /// <summary>
        /// Exactly one file is accepted; zero or several files return null.
        /// </summary>
        private static string GetFileNameFromDrop(DragEventArgs e)
        {
            if (e.Data.GetData(DataFormats.FileDrop) is string[] {Length: 1} fileNames)
            {
                return fileNames[0];
            }
            return null;
        }

        #endregion

        #region Notify Property Changes

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Besides notifying bindings, this is where a new selected view model triggers creation of
        /// the message to send.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

            if (propertyName == nameof(TheSelectedMessageViewModel))
                SetMessageToSend(TheSelectedMessageViewModel);
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Repeated calls do nothing; the client is disposed directly without Disconnect, so event
        /// subscriptions are not removed one by one and no disconnect is logged.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            _client?.Dispose();
            _client = null;

            _isDisposed = true;
        }

        #endregion
    }
}
