/*
 * MediatR command with no result that carries a RecordingConfigDto. The config is stored as given,
 * without a null check.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands
{
    public class SetRecordingConfig : IRequest
    {
        public SetRecordingConfig(RecordingConfigDto recordingConfig)
        {
            RecordingConfig = recordingConfig;
        }

        public RecordingConfigDto RecordingConfig { get; }
    }
}
