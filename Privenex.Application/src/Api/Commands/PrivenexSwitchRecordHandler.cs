/*
 * Switches to a record for remote clients. It refuses while a method computer exists, then
 * resolves the API method name to a method id and a 3D flag. Next it closes the open method with
 * the close handler that matches its kind, and finally it opens the method for post-process on the
 * requested record. Each step is awaited before the next starts.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Helpers;
using Privenex.Application.Measurement.Commands;
using Privenex.Application.Methods.Commands;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;

namespace Privenex.Application.Api.Commands
{
    /// <summary>
    /// Remote record switch: closes whatever method is open, then opens the named method for
    /// post-process on the requested record (the latest one when none is named).
    /// </summary>
    public class PrivenexSwitchRecordHandler : IApiCommandHandler<PrivenexSwitchRecord>
    {
        private readonly IDomainApp _app;
        private readonly MethodRepositoryHelper _methodRepositoryHelper;
        private readonly OpenMethodForPostProcessHandler _openMethodForPostProcessHandler;
        private readonly CloseMethodHandler _closeMethodHandler;
        private readonly ClosePostProcessMethodHandler _closePostProcessMethodHandler;

        public PrivenexSwitchRecordHandler(IDomainApp app, MethodRepositoryHelper methodRepositoryHelper,
            OpenMethodForPostProcessHandler openMethodForPostProcessHandler, CloseMethodHandler closeMethodHandler,
            ClosePostProcessMethodHandler closePostProcessMethodHandler)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _methodRepositoryHelper = methodRepositoryHelper ?? throw new ArgumentNullException(nameof(methodRepositoryHelper));
            _openMethodForPostProcessHandler = openMethodForPostProcessHandler ?? throw new ArgumentNullException(nameof(openMethodForPostProcessHandler));
            _closeMethodHandler = closeMethodHandler ?? throw new ArgumentNullException(nameof(closeMethodHandler));
            _closePostProcessMethodHandler = closePostProcessMethodHandler ?? throw new ArgumentNullException(nameof(closePostProcessMethodHandler));
        }

        public async Task Handle(PrivenexSwitchRecord request, CancellationToken cancellationToken)
        {
            // A non-null MethodComputer makes the switch throw before anything is closed, so the
            // open method stays as it was.
            if (_app.MethodComputer != null)
            {
                throw new InvalidOperationException("Measurement cannot be running.");
            }

            // Both lookups run before any close, so if either throws, the current method is still
            // open.
            bool is3dMethod = _methodRepositoryHelper.Is3dMethod(request.MethodName);
            string methodId = _methodRepositoryHelper.GetMethodIdFromApiMethodName(request.MethodName);
            // A realtime method is closed with the regular close command, and any other open
            // method with the post-process close command. With no method open, nothing is closed.
            if (_app.Method is RealtimeMethod)
            {
                await _closeMethodHandler.Handle(new CloseMethodCommand(_app.Method.Id), cancellationToken).ConfigureAwait(false);
            }
            else if (_app.Method != null)
            {
                await _closePostProcessMethodHandler.Handle(new ClosePostProcessMethodCommand(_app.Method.Id), cancellationToken).ConfigureAwait(false);
            }

            // Runs only after the close has completed, so two methods are never open at once
            // through this handler; ConfigureAwait(false) lets the continuations run off the
            // captured context.
            await _openMethodForPostProcessHandler
                .Handle(new OpenMethodForPostProcessRemotely(methodId, request.RecordName, is3dMethod), cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
