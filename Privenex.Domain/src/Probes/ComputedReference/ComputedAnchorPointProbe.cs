using Privenex.Domain.Computation.MotionRemoval;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Vibrography;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;

namespace Privenex.Domain.Probes.ComputedReference;

/// <summary>
/// Represents a definition of a point probe that is used for dynamic (vibration) measurement.
/// </summary>
/// <remarks>
/// The probe can make measurement relative to an origin.
/// The origin is set when the computation is reset.
/// </remarks>
public class ComputedAnchorPointProbe : ComputedPointProbe
{
    private readonly AnchorPointProbe _probe;

    /// <summary>
    /// Creates a new instance of a probe on basis of reference probe.
    /// </summary>
    /// <param name="probe">The reference probe.</param>
    public ComputedAnchorPointProbe(AnchorPointProbe probe)
        : base(probe, VibrographyOptions.CreateWithDefaults())
    {
        _probe = probe ?? throw new ArgumentNullException(nameof(probe));
    }

    /// <summary>
    /// Returns null when there is no reference point yet, when the mode removes nothing, or when
    /// perspective removal lacks a mapper or calibrations.
    /// </summary>
    internal IMotionRemoverProvider? TryCreateMotionRemoverProvider(JoinedMonoMapper? joinedMapper, IReadOnlyList<MonoCalibration>? calibrations)
    {
        var anchorReferencePoint = ReferencePoint;
        if (anchorReferencePoint == null)
        {
            return null;
        }

        IMotionRemoverProvider? motionRemoverProvider;

        switch (_probe.Mode)
        {
            case MotionRemovalMode.None:
                motionRemoverProvider = null;
                break;
            case MotionRemovalMode.Translation:
                motionRemoverProvider = new TranslationMotionRemoverProvider(anchorReferencePoint.Value, _probe.Multiplier);
                break;
            case MotionRemovalMode.PartialPerspective:
                // Partial perspective needs both the joined mapper and the per-camera
                // calibrations; without either of them motion is not removed.
                if (joinedMapper != null && calibrations != null)
                {
                    // The anchor is passed as a 2D point, so its Z coordinate is dropped.
                    motionRemoverProvider = new PerspectiveMotionRemoverProvider(
                        anchorReferencePoint.Value.ToPoint2DNoZ(),
                        _probe.Multiplier,
                        _probe.Method,
                        joinedMapper,
                        calibrations);
                }
                else
                {
                    motionRemoverProvider = null;
                }
                break;
            // World perspective yields no provider from this probe.
            case MotionRemovalMode.WorldPerspective:
                motionRemoverProvider = null;
                break;
            default:
                // Any mode value outside the enum is rejected.
                throw new ArgumentOutOfRangeException();
        }

        return motionRemoverProvider;
    }
}
