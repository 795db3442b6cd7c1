/*
 * Checks a client/server pair message by message. For every type the client's resolver lists, it
 * builds an empty instance and sends it through the client's processor. Commands must complete,
 * queries must return a non-null response, and events published on the server aggregator must
 * reach a client subscriber within the client's write timeout. TestProtocolCompletenessAsync
 * drives the loop, RunMessageTest picks the path by message kind, and RunCommand, RunQuery and
 * RunEvent perform the round trips. Event tests share one static reset event, which
 * OnClientNotification sets, so event tests must not run concurrently.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Prism.Events;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Resolvers;
using Utils.Logger;

namespace Utility.Messaging.Utilities
{
  // Useful extension methods for the MessageClient
  public static class MessageClientExtensions
  {
    #region Logger

    private static readonly ILogger Log = LogManager.GetLogger(typeof(MessageClientExtensions));

    #endregion

    /// <summary>
    /// Signalled by OnClientNotification and waited on by RunEvent; it is static, so every call
    /// across all clients uses this one instance.
    /// </summary>
    private static readonly ManualResetEventSlim ManualEvent = new ManualResetEventSlim();

    // Process all messages in 'resolver' by sending pings to the server
    // and verifying that it can return that ping back
    /// <exception cref="ArgumentNullException"><paramref name="client"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="serverEventAggregator"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="communicationExceptions"/> is <see langword="null"/>.</exception>
    public static async Task TestProtocolCompletenessAsync(this IMessageClient client, IEventAggregator serverEventAggregator,
      ICollection<CommunicationException> communicationExceptions)
    {
      if (client == null)
        throw new ArgumentNullException(nameof(client));
      if (serverEventAggregator == null)
        throw new ArgumentNullException(nameof(serverEventAggregator));
      if (communicationExceptions == null)
        throw new ArgumentNullException(nameof(communicationExceptions));

      IReadOnlyMessageTypeResolver resolver = client.Config.MessageResolver;
      foreach (Type messageType in resolver.MessageTypes)
      {
        // Only CommunicationException is collected before the loop moves on; any other exception
        // ends the whole run and reaches the caller, such as the InvalidOperationException for a
        // missing event or a null query response.
        try
        {
          await RunMessageTest(client, resolver, serverEventAggregator, messageType).ConfigureAwait(false);
        }
        catch (CommunicationException exception)
        {
          communicationExceptions.Add(exception);
        }
      }
    }

    private static async Task RunMessageTest(IMessageClient client, IReadOnlyMessageTypeResolver resolver, IEventAggregator serverEventAggregator, Type messageType)
    {
      if (client == null)
        throw new ArgumentNullException(nameof(client));
      if (resolver == null)
        throw new ArgumentNullException(nameof(resolver));
      if (serverEventAggregator == null)
        throw new ArgumentNullException(nameof(serverEventAggregator));
      if (messageType == null)
        throw new ArgumentNullException(nameof(messageType));

      // The same processor serves all three kinds: it is passed as an IMediator for commands and
      // queries, and as a stream processor for event subscriptions.
      IClientStreamProcessor clientProcessor = client.GetProcessor();

      switch (MessageTypeScanner.GetMessageType(messageType))
      {
        case MessageKind.Command:
          // SubscribeServerEvent is not tested on its own; RunEvent sends it itself before and
          // after each event test whenever the processor supplies one.
          if (messageType != typeof(SubscribeServerEvent))
          {
            Log.Debug("Testing Command: " + messageType.Name);
            await RunCommand(resolver, clientProcessor, resolver.GetMessageName(messageType)).ConfigureAwait(false);
          }
          break;

        case MessageKind.Query:
          Log.Debug("Testing Query: " + messageType.Name);
          await RunQuery(resolver, clientProcessor, resolver.GetMessageName(messageType)).ConfigureAwait(false);
          break;

        case MessageKind.Event:
          Log.Debug("Testing Event: " + messageType.Name);
          await RunEvent(client.WriteTimeoutMs, resolver, clientProcessor, serverEventAggregator, resolver.GetMessageName(messageType)).ConfigureAwait(false);
          break;

        case MessageKind.Other:
          Log.Debug("Skipping: " + messageType.Name);
          break;

        default:
          // Reached only for a MessageKind value outside the four handled cases.
          throw new ArgumentOutOfRangeException();
      }
    }


    private static async Task RunCommand(IReadOnlyMessageTypeResolver resolver, IMediator processor, string commandName)
    {
      if (resolver == null)
        throw new ArgumentNullException(nameof(resolver));
      if (processor == null)
        throw new ArgumentNullException(nameof(processor));
      if (commandName == null)
        throw new ArgumentNullException(nameof(commandName));

      // The message is built empty from its name, and the cast requires the type to implement
      // IRequest; otherwise an InvalidCastException ends the run.
      IRequest command = (IRequest)MessageLister.CreateEmptyMessageInstanceFromName(resolver, commandName);
      await processor.Send(command, default(CancellationToken)).ConfigureAwait(false);
    }

    // ReSharper disable once SuggestBaseTypeForParameter
    private static async Task RunQuery(IReadOnlyMessageTypeResolver resolver, IMediator processor, string queryName)
    {
      if (resolver == null)
        throw new ArgumentNullException(nameof(resolver));
      if (processor == null)
        throw new ArgumentNullException(nameof(processor));
      if (queryName == null)
        throw new ArgumentNullException(nameof(queryName));

      var query = (IBaseRequest)MessageLister.CreateEmptyMessageInstanceFromName(resolver, queryName);
      // The untyped Send serves the query's response type, which the static IBaseRequest type
      // cannot name.
      dynamic response = await processor.Send((object)query).ConfigureAwait(false);
      // A query passes only if its handler returns a non-null response; a null one throws
      // InvalidOperationException, which is not collected as a CommunicationException.
      if (ReferenceEquals(response, null))
        throw new InvalidOperationException("Response returned from '" + queryName + "' query is null which is not allowed.");
    }

    private static async Task RunEvent(
      int timeoutMs, // Number of ms to wait for the client to receive notification before exception is thrown
      IReadOnlyMessageTypeResolver resolver,
      // ReSharper disable once SuggestBaseTypeForParameter
      IClientStreamProcessor clientProcessor,
      // ReSharper disable once SuggestBaseTypeForParameter
      IEventAggregator serverEventAggregator,
      string eventName)
    {
      if (resolver == null)
        throw new ArgumentNullException(nameof(resolver));
      if (clientProcessor == null)
        throw new ArgumentNullException(nameof(clientProcessor));
      if (serverEventAggregator == null)
        throw new ArgumentNullException(nameof(serverEventAggregator));
      if (eventName == null)
        throw new ArgumentNullException(nameof(eventName));

      var notification = (INotification)MessageLister.CreateEmptyMessageInstanceFromName(resolver, eventName);
      Type eventType = resolver.GetMessageType(eventName);

      // When a command is returned, it is sent before publishing and sent again with
      // RemoveRegistration set in the finally block; when null, both sends are skipped.
      SubscribeServerEvent? subscribeCommand = clientProcessor.TryCreateServerEventSubscriptionCommand(eventType);

      if (subscribeCommand != null)
      {
        await clientProcessor.Send(subscribeCommand, default(CancellationToken)).ConfigureAwait(false);
      }

      try
      {
        // The handler is attached before the reset and publish so the notification raised by the
        // publish cannot be missed; ThreadOption.PublisherThread runs it on the thread that
        // delivers the notification.
        clientProcessor.SubscribeMessageType(eventType, OnClientNotification, ThreadOption.PublisherThread, false);
        // Clears a signal left by an earlier event test, so the wait below reacts only to this
        // publish.
        ManualEvent.Reset();
        serverEventAggregator.PublishMessageEvent(notification); // publish from the server

        // Wait blocks the current thread synchronously for up to timeoutMs; with a write timeout
        // of 5000 it gives up after five seconds and throws.
        if (!ManualEvent.Wait(timeoutMs))
        {
          throw new InvalidOperationException("Event '" + eventName + "' did not arrive.");
        }
      }
      finally
      {
        // Cleanup runs on success and on timeout alike: the handler is detached first, then the
        // same subscription command object is reused to remove the registration.
        clientProcessor.UnsubscribeMessageType(eventType, OnClientNotification);

        if (subscribeCommand != null)
        {
          subscribeCommand.RemoveRegistration = true;
          await clientProcessor.Send(subscribeCommand, default(CancellationToken)).ConfigureAwait(false);
        }
      }
    }

    /// <summary>
    /// The payload is ignored: any notification of the subscribed type delivered to the client
    /// counts as arrival.
    /// </summary>
    private static void OnClientNotification(INotification notification)
    {
      ManualEvent.Set();
    }
  }
}
