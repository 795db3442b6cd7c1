using Privenex.Application.Requests.Methods.Dtos;
using GalriNor.Types.Calibration;

namespace Privenex.Application.Requests.Scripts.Dtos {
    /// <summary>
    /// A probe that a detection script found, with the score the detector gave it.
    /// </summary>
    public abstract class ScriptProbeDto {
        public abstract ProbeTypeDto Type { get; }
        public double PredictedScore { get; set; }
    }

    /// <summary>
    /// A detected line, from its start to its end point in camera pixels.
    /// </summary>
    public abstract class ScriptLineProbeBaseDto : ScriptProbeDto {
        public CameraPointPx StartPt { get; set; }
        public CameraPointPx EndPt { get; set; }
    }

    public class ScriptLineProbeDto : ScriptLineProbeBaseDto {
        public override ProbeTypeDto Type => ProbeTypeDto.Line;
    }

    public class ScriptExtremeLineDto : ScriptLineProbeBaseDto {
        public override ProbeTypeDto Type => ProbeTypeDto.ExtremeLine;
    }
}
