/*
 * Holds the names of methods affected by a calibration change in two lists, realtime and offline.
 * Any is true when either list has entries.
 */
using System.Collections.Generic;
using System.Linq;

namespace Privenex.Application.Requests.Calibration.Dtos
{
    public class AffectedMethodsDto
    {
        public IList<string> RealtimeMethods { get; set; } = new List<string>();

        public IList<string> OfflineMethods { get; set; } = new List<string>();

        public bool Any()
        {
            return RealtimeMethods.Any() || OfflineMethods.Any();
        }
    }
}
