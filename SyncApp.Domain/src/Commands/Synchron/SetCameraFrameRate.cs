/*
 * Builds the CAM command with a frame rate in hertz, so 50 formats as "CAM 50", and expects "CAM
 * <ok>" back.
 */
namespace SyncApp.Domain.Commands.Synchron;

public class SetCameraFrameRate : ISynchronCommand {
    private int _frameRateHz;

    public SetCameraFrameRate( int frameRateHz ) {
        _frameRateHz = frameRateHz;
    }

    private const string Name = "CAM";

    public string ResponsePrefix => Name;

    public string Format() {
        return $"{Name} {_frameRateHz}";
    }

    public string SuccessResponse => "CAM <ok>";
}
