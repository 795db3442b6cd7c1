#region

using System;
using Privenex.Application.Requests.Common.Requests;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Utils.Logger;

#endregion

namespace Privenex.Application.Common.Requests;

/// <summary>
/// Additional functions for the <see cref="IIsMethodSpecific"/> interface.
/// </summary>
public static class IsMethodSpecificExtensions
{
    private static readonly ILogger Log = LogManager.GetLogger(typeof(IsMethodSpecificExtensions));

    /// <summary>
    /// Validates the provided request and returns the method specified inside the request.
    /// </summary>
    /// <param name="request">Request to validate.</param>
    /// <param name="app">Current domain application.</param>
    /// <param name="validMethod">The method specified inside the request or <see langword="null"/>.</param>
    /// <returns><see langword="true"/> if the specified method is same as the current method, otherwise <see langword="false"/>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="request"/> is <see langword="null"/> or <paramref name="app"/> is <see langword="null"/>.</exception>
    public static bool TryGetMethodIdentity(this IIsMethodSpecific request, IDomainApp app, out Method validMethod)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        if (app == null)
        {
            throw new ArgumentNullException(nameof(app));
        }

        var method = app.Method;

        // No open method is treated as a normal mismatch. It returns false and does not throw.
        if (method == null)
        {
            Log.Info($"UI probably sent {request.GetType().Name} request when method has been closed via API.");
            validMethod = null;
            return false;
        }

        // A request for a method other than the open one is rejected. Callers should drop the
        // request when this returns false.
        if (request.MethodId != method.Id)
        {
            Log.Info($"Values for method {request.MethodId} are requested but {method.Id} is found. Domain has changed via API probably.");
            validMethod = null;
            return false;
        }

        validMethod = method;
        return true;
    }

    /// <summary>
    /// Validates the provided request and returns the real-time method specified inside the request.
    /// </summary>
    /// <param name="request">Request to validate.</param>
    /// <param name="app">Current domain application.</param>
    /// <param name="validMethod">The method specified inside the request or <see langword="null"/>.</param>
    /// <returns><see langword="true"/> if the specified method is same as the current method, otherwise <see langword="false"/>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="request"/> is <see langword="null"/> or <paramref name="app"/> is <see langword="null"/>.</exception>
    public static bool TryGetRealtimeMethodIdentity(this IIsMethodSpecific request, IDomainApp app, out RealtimeMethod validMethod)
    {
        // A matching id with the wrong method type throws, while a mismatch or a missing method
        // returns false. The assignment compared with null yields true for a match and false for
        // the mismatch.
        return TryGetMethodIdentity(request, app, out var method) ?
            method is RealtimeMethod m ? (validMethod = m) != null : throw new InvalidOperationException("Provided method is not a real-time method.") :
            (validMethod = null) != null;
    }

    /// <summary>
    /// Validates the provided request and returns the offline method specified inside the request.
    /// </summary>
    /// <param name="request">Request to validate.</param>
    /// <param name="app">Current domain application.</param>
    /// <param name="validMethod">The method specified inside the request or <see langword="null"/>.</param>
    /// <returns><see langword="true"/> if the specified method is same as the current method, otherwise <see langword="false"/>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="request"/> is <see langword="null"/> or <paramref name="app"/> is <see langword="null"/>.</exception>
    public static bool TryGetOfflineMethodIdentity(this IIsMethodSpecific request, IDomainApp app, out OfflineMethod validMethod)
    {
        // This mirrors the real-time variant. An open real-time method with the same id throws
        // here instead of returning false.
        return TryGetMethodIdentity(request, app, out var method) ?
            method is OfflineMethod m ? (validMethod = m) != null : throw new InvalidOperationException("Provided method is not an offline method.") :
            (validMethod = null) != null;
    }
}
