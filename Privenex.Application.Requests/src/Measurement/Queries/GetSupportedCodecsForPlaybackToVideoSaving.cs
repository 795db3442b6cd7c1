/*
 * Parameterless MediatR request answered with the codec names offered for saving playback to
 * video.
 */
using System.Collections.Generic;
using MediatR;

namespace Privenex.Application.Requests.Measurement.Queries
{
    public class GetSupportedCodecsForPlaybackToVideoSaving : IRequest<IReadOnlyList<string>>
    {
        public GetSupportedCodecsForPlaybackToVideoSaving()
        {
        }
    }
}
