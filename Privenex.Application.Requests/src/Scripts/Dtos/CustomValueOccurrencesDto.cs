/*
 * Collects method names where a custom value occurs, split into realtime or offline and 2D or 3D,
 * and renders them as text. All four lists start empty, so a fresh instance renders an empty
 * string.
 */
using System.Collections.Generic;
using System.Linq;

namespace Privenex.Application.Requests.Scripts.Dtos {
    public class CustomValueOccurrencesDto {
        public IList<string> Realtime2dMethods { get; set; } = new List<string>();
        public IList<string> Realtime3dMethods { get; set; } = new List<string>();
        public IList<string> Offline2DMethods { get; set; } = new List<string>();
        public IList<string> Offline3DMethods { get; set; } = new List<string>();

        /// <summary>
        /// Appends each non-empty list in a fixed order: 2D realtime, 3D realtime, 2D offline, 3D
        /// offline. Each name goes on its own line with a tag, and any non-empty result starts with
        /// a newline. Example: Realtime2dMethods [A, B] gives NewLine + "A [2D Realtime]" + NewLine
        /// + "B [2D Realtime]".
        /// </summary>
        public override string ToString() {
            var sOverall = string.Empty;
            if (Realtime2dMethods.Any())
                sOverall += System.Environment.NewLine + string.Join(System.Environment.NewLine, Realtime2dMethods.Select(o => o + " [2D Realtime]"));
            if (Realtime3dMethods.Any())
                sOverall += System.Environment.NewLine + string.Join(System.Environment.NewLine, Realtime3dMethods.Select(o => o + " [3D Realtime]"));
            if (Offline2DMethods.Any())
                sOverall += System.Environment.NewLine + string.Join(System.Environment.NewLine, Offline2DMethods.Select(o => o + " [2D Offline]"));
            if (Offline3DMethods.Any())
                sOverall += System.Environment.NewLine + string.Join(System.Environment.NewLine, Offline3DMethods.Select(o => o + " [3D Offline]"));

            return sOverall;
        }
    }
}
