/*
 * Holds a list of value configurations and a flag for triggered recording mode.
 */
using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Dtos
{
    public class OutputValueConfigsDto
    {
        public IList<ValueConfigDto> Values { get; set; }
        public bool IsTriggeredRecordingModeEnabled { get; set; }
    }
}
