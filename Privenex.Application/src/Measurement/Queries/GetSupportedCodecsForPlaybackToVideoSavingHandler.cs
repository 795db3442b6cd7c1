/*
 * Lists the codecs that the raw video writer service supports, for saving playback to video. The
 * service call runs on a thread-pool task, so the caller awaits it without blocking.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Measurement.Services;
using StructureMap;

namespace Privenex.Application.Measurement.Queries
{
    public class GetSupportedCodecsForPlaybackToVideoSavingHandler : IRequestHandler<GetSupportedCodecsForPlaybackToVideoSaving, IReadOnlyList<string>>
    {
        private readonly IRawVideoWriterService _videoWriterService;

        public GetSupportedCodecsForPlaybackToVideoSavingHandler(IRawVideoWriterService videoWriterService)
        {
            _videoWriterService = videoWriterService;
        }

        public async Task<IReadOnlyList<string>> Handle(GetSupportedCodecsForPlaybackToVideoSaving request, CancellationToken cancellationToken)
        {
            // Starts as an empty array so the variable is definitely assigned; the task then
            // replaces it with the service's list.
            IReadOnlyList<string> supportedCodecs = Array.Empty<string>();

            // The token can only stop the task from starting; once GetSupportedCodecs is running
            // it is not interrupted, and ConfigureAwait(false) lets the continuation resume off
            // the caller's context.
            await Task.Run(() => {
                supportedCodecs = _videoWriterService.GetSupportedCodecs();
            }, cancellationToken).ConfigureAwait(false);

            return supportedCodecs;
        }
    }
}
