/*
 * Parameterless query returning the recording config DTO; no method id is passed.
 */
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

namespace Privenex.Application.Requests.Methods.Queries
{
    public class GetRecordingConfig : IRequest<RecordingConfigDto>
    {
        public GetRecordingConfig() { }
    }
}
