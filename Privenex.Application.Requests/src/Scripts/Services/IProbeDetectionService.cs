using System.Collections.Generic;
using Privenex.Application.Requests.Scripts.Dtos;
using GalriNor.Types.Grid;

namespace Privenex.Application.Requests.Scripts.Services {
    /// <summary>
    /// What the probe detection script returns when it is run: a detector of one probe in the
    /// current camera images.
    /// </summary>
    public interface IProbeDetectionService {
        /// <summary>
        /// The probe found in <paramref name="images"/>, or null when there is none.
        /// </summary>
        ScriptProbeDto TryDetectProbe(IReadOnlyList<CameraImageB> images);
    }
}
