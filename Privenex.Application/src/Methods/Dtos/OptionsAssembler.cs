/*
 * Converts option objects in both directions between the request DTOs and the domain and tracking
 * types: vector display, vibrography, global and per-point computation, stereo correspondence,
 * probe detection, and specimen tensile-tracker and edge-detection options. Most pairs copy fields
 * one to one, with decimal/double casts on the global computation thresholds. The per-point
 * mapping is different: one DTO MotionType carries both a tracking direction and a MotionTypes
 * set. It is split into the two on the way in and combined back on the way out. Detection options
 * dispatch on their runtime subtype, and an unmatched enum value or subtype throws
 * ArgumentOutOfRangeException.
 */
using System;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Computation;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.Reference.Common;
using Privenex.Domain.Vectors;
using Privenex.Domain.Vibrography;
using Privenex.Domain.Settings;
using GalriNor.Tracking;
using GalriNor.Tracking.Options;
using GalriNor.Tracking.Search.Stereo;
using Utils.Common.Extensions;

namespace Privenex.Application.Methods.Dtos;

/// <summary>
/// Stateless helper class, so its methods can be called in any order. Some are extension methods on
/// the DTO or domain types.
/// </summary>
internal static class OptionsAssembler
{
    #region Vector Options

    /// <summary>
    /// Converts a MethodVectorOptionsDto to a VectorDisplayOptions domain object.
    /// </summary>
    internal static VectorDisplayOptions VectorDisplayOptionsDtoToDomain(MethodVectorOptionsDto dto)
    {
        DisplayedVectorType displayedVectorType = dto.DisplayedVectorType.ConvertTo<DisplayedVectorType>();
        double vectorMultiplier = dto.VectorMultiplier;
        return new VectorDisplayOptions(displayedVectorType, vectorMultiplier);
    }

    /// <summary>
    /// Converts a VectorDisplayOptions domain object to a MethodVectorOptionsDto.
    /// </summary>
    internal static MethodVectorOptionsDto VectorDisplayOptionsToDto(VectorDisplayOptions domain)
    {
        return new MethodVectorOptionsDto
        {
            DisplayedVectorType = domain.DisplayedVectorType.ConvertTo<DisplayedVectorTypeDto>(),
            VectorMultiplier = domain.VectorMultiplier
        };
    }

    #endregion

    #region Vibrography Options

    internal static VibrographyOptions VibrographyOptionsDtoToDomain(MethodVibrographyOptionsDto dto)
    {
        // The arguments are positional, so they must stay in the VibrographyOptions constructor's
        // order: history length in seconds, window size in samples, then DC bin skip count.
        return new VibrographyOptions(dto.FrequencyHistoryLengthSeconds, dto.WindowSizeSamples, dto.DcBinSkipCount);
    }

    internal static MethodVibrographyOptionsDto VibrographyOptionsToDto(VibrographyOptions domain)
    {
        return new MethodVibrographyOptionsDto
        {
            FrequencyHistoryLengthSeconds = domain.FrequencyHistoryLengthSeconds,
            WindowSizeSamples = domain.WindowSizeSamples,
            DcBinSkipCount = domain.DcBinSkipCount
        };
    }

    #endregion

    #region Computation Options

    /// <summary>
    /// Converts a MethodComputationOptionsDto to a GlobalComputationOptions domain object.
    /// </summary>
    internal static GlobalComputationOptions GlobalComputationOptionsDtoToDomain(MethodComputationOptionsDto dto)
    {
        // Constraints = { ... } has no new, so it sets members on the Constraints object that
        // SubpixelConfig already holds; it does not replace it. The C# language rules also mean
        // Constraints must be a reference type for this to compile. The DTO thresholds are
        // decimals and are cast to double here. A true UseAntiAliasingGradient selects
        // AntiAliasing, and false selects GaussianDerivativeFilter.
        var subpixelConfig = new SubpixelConfig
        {
            Constraints =
            {
                MaxNoiseResidualPerPixel = (double)dto.MaxResidualPerPixel,
                MaxPositionSigmaPx = (double)dto.MaxPositionSigmaPx
            },
            GradientMethod = dto.UseAntiAliasingGradient
                ? GalriNor.Tracking.Gradient.GradientComputationMethod.AntiAliasing
                : GalriNor.Tracking.Gradient.GradientComputationMethod.GaussianDerivativeFilter,
            GradientScaleFactor = (double)dto.GradientScaleFactor,
            FilterLength = dto.FilterLengthPx
        };


        // These positional arguments must match the GlobalComputationOptions constructor order:
        // lost search period, axial distance, transversal distance, then the balanced reference
        // image count.
        return new GlobalComputationOptions(
            subpixelConfig,
            dto.LostSearchPeriod,
            dto.AxialMaxSearchDistancePx,
            dto.TransMaxSearchDistancePx,
            dto.BalancedReferenceImageCount
        );
    }

    /// <summary>
    /// Converts a GlobalComputationOptions domain object to a MethodComputationOptionsDto.
    /// </summary>
    internal static MethodComputationOptionsDto GlobalComputationOptionsToDto(GlobalComputationOptions domain)
    {
        // Casting double to decimal throws OverflowException for NaN, infinity or values beyond
        // decimal's range. Any gradient method other than AntiAliasing becomes false, so it reads
        // back in as GaussianDerivativeFilter.
        return new MethodComputationOptionsDto
        {
            MaxPositionSigmaPx = (decimal)domain.SubpixelConfig.Constraints.MaxPositionSigmaPx,
            MaxResidualPerPixel = (decimal)domain.SubpixelConfig.Constraints.MaxNoiseResidualPerPixel,
            LostSearchPeriod = domain.LostSearchPeriod,
            AxialMaxSearchDistancePx = domain.AxialMaxSearchDistancePx,
            TransMaxSearchDistancePx = domain.TransMaxSearchDistancePx,
            BalancedReferenceImageCount = domain.BalancedReferenceImageCount,
            UseAntiAliasingGradient =
                domain.SubpixelConfig.GradientMethod == GalriNor.Tracking.Gradient.GradientComputationMethod.AntiAliasing,
            GradientScaleFactor = (decimal)domain.SubpixelConfig.GradientScaleFactor,
            FilterLengthPx = domain.SubpixelConfig.FilterLength
        };
    }

    /// <summary>
    /// Converts a PointComputationOptionsDto to a PointComputationOptions domain object.
    /// </summary>
    internal static PointComputationOptions ComputationOptionsDtoToDomain(PointComputationOptionsDto dto)
    {
        // The single DTO motion type is split into two values. For example, Axial gives
        // MotionTypes.AxialOrTransversal with direction Axial, and ScaledAxial gives
        // MotionTypes.Original with direction Axial.
        var options = new PointOptions(dto.TemplateSizePx, MotionTypeDtoToDomain(dto.MotionType));
        var trackingDirection = MotionTypeDtoToDirection(dto.MotionType);
        return new PointComputationOptions(trackingDirection, options);
    }

    /// <summary>
    /// Converts a PointComputationOptions domain object to a PointComputationOptionsDto.
    /// </summary>
    internal static PointComputationOptionsDto ComputationOptionsToDto(PointComputationOptions domain)
    {
        // MotionTypesToDto combines the stored set and direction back into one DTO value. For
        // example, (AxialOrTransversal, Transversal) gives Transversal.
        return new PointComputationOptionsDto
        {
            TemplateSizePx = domain.CommonOptions.TemplateSize,
            MotionType = MotionTypesToDto(domain.CommonOptions.MotionTypes, domain.TrackingDirection)
        };
    }

    #endregion

    #region Stereo Matcher Options

    /// <summary>
    /// Converts a CorrespondenceFinderOptionsDto to a CorrespondenceFinderOptions domain object.
    /// </summary>
    internal static CorrespondenceFinderOptions CorrespondenceFinderOptionsDtoToDomain(this CorrespondenceFinderOptionsDto dto)
    {
        // ComputationMethod is always D1 whatever the DTO holds, and the reverse mapping does not
        // store it. The nested MatcherOptions and TemplateVariation initializers set members on
        // the objects the constructor created. TemplateSide goes to the constructor and is read
        // back from MatcherOptions.TemplateSide.
        var options = new CorrespondenceFinderOptions(dto.TemplateSide)
        {
            ComputationMethod = CorrespondenceFinderComputationMethod.D1,
            MaxDisparityChangePx = dto.MaxDisparityChangePx,
            MaxGlobalSearchRadiusPx = dto.MaxGlobalSearchRadiusPx,
            MatcherOptions =
            {
                MaxFinalEpipolarUndistPx = dto.MaxFinalEpipolarUndistPx,
                TemplateVariation =
                {
                    TryComplexTransforms = dto.ComplexSearch
                }
            },
            MinTemplatePatternQuality = dto.PatternQualityScore
        };
        // Constraints is a reference type, as the nested initializer in
        // GlobalComputationOptionsDtoToDomain requires. So setting its members through this local
        // changes the refiner constraints held by options itself.
        SubpixelConfig refinerConfig = options.MatcherOptions.RefiningOptions.Config;
        refinerConfig.Constraints.MaxPositionSigmaPx = dto.MaxPositionSigmaPx;
        refinerConfig.Constraints.MaxNoiseResidualPerPixel = dto.MaxResidualPerPixel;
        return options;
    }

    /// <summary>
    /// Converts a CorrespondenceFinderOptions domain object to a CorrespondenceFinderOptionsDto.
    /// </summary>
    internal static CorrespondenceFinderOptionsDto CorrespondenceFinderOptionsDomainToDto(CorrespondenceFinderOptions domain)
    {
        // ComputationMethod has no DTO field and is not carried over. A round trip always restores
        // it as D1.
        return new CorrespondenceFinderOptionsDto
        {
            TemplateSide = domain.MatcherOptions.TemplateSide,
            MaxDisparityChangePx = domain.MaxDisparityChangePx,
            MaxGlobalSearchRadiusPx = domain.MaxGlobalSearchRadiusPx,
            MaxFinalEpipolarUndistPx = domain.MatcherOptions.MaxFinalEpipolarUndistPx,
            MaxPositionSigmaPx = domain.MatcherOptions.RefiningOptions.Config.Constraints.MaxPositionSigmaPx,
            MaxResidualPerPixel = domain.MatcherOptions.RefiningOptions.Config.Constraints.MaxNoiseResidualPerPixel,
            PatternQualityScore = domain.MinTemplatePatternQuality,
            ComplexSearch = domain.MatcherOptions.TemplateVariation.TryComplexTransforms
        };
    }

    #endregion

    #region Probe Computation Options

    /// <summary>
    /// Updates the computation options of a domain Probe from a ReferenceProbeDto.
    /// </summary>
    internal static void TryUpdateDomainProbeComputationOptionsFromDto(this Probe probeToUpdate, ReferenceProbeDto sourceDto)
    {
        // The main computation options are always replaced. The transversal options change only
        // for a TransLineProbe whose DTO has them; otherwise the existing ones stay.
        probeToUpdate.ComputationOptions = ComputationOptionsDtoToDomain(sourceDto.ComputationOptions);

        if (probeToUpdate is TransLineProbe transLineProbe)
        {
            // This throws InvalidCastException if a TransLineProbe is paired with a DTO that is
            // not a ReferenceTransLineProbeDto.
            var transLineSourceDto = (ReferenceTransLineProbeDto)sourceDto;
            if (transLineSourceDto.TransComputationOptions is not null)
            {
                transLineProbe.TransComputationOptions = ComputationOptionsDtoToDomain(transLineSourceDto.TransComputationOptions);
            }
        }
    }

    /// <summary>
    /// The scaled and unscaled variants give the same direction. Omnidirectional,
    /// ScaledOmnidirectional and Any all give Original, so MotionTypeDtoToDomain must tell them
    /// apart.
    /// </summary>
    internal static PointTrackingDirection MotionTypeDtoToDirection(MotionType motionType)
    {
        return motionType switch
        {
            MotionType.ScaledAxial or MotionType.Axial => PointTrackingDirection.Axial,
            MotionType.ScaledTransversal or MotionType.Transversal => PointTrackingDirection.Transversal,
            MotionType.ScaledOmnidirectional or MotionType.Omnidirectional or MotionType.Any => PointTrackingDirection.Original,
            _ => throw new ArgumentOutOfRangeException(nameof(motionType), motionType, null)
        };
    }

    /// <summary>
    /// This covers the other half of the split. The Scaled* variants give Original, the plain
    /// directional ones give AxialOrTransversal, and only Any gives All. For example,
    /// ScaledTransversal becomes (Transversal direction, Original).
    /// </summary>
    internal static MotionTypes MotionTypeDtoToDomain(MotionType motionType)
    {
        switch (motionType)
        {
            case MotionType.ScaledAxial:
            case MotionType.ScaledTransversal:
            case MotionType.ScaledOmnidirectional:
                return MotionTypes.Original;
            case MotionType.Axial:
            case MotionType.Transversal:
            case MotionType.Omnidirectional:
                return MotionTypes.AxialOrTransversal;
            case MotionType.Any:
                return MotionTypes.All;
            default:
                throw new ArgumentOutOfRangeException(nameof(motionType), motionType, null);
        }
    }

    /// <summary>
    /// This inverts the two splitting methods together. Any is the only value mapping to All and
    /// always pairs with Original, so All with the Axial or Transversal direction throws.
    /// </summary>
    internal static MotionType MotionTypesToDto(MotionTypes motionTypes, PointTrackingDirection direction)
    {
        return direction switch
        {
            PointTrackingDirection.Original => OriginalTrackingDirectionToMotionTypeDto(motionTypes),
            PointTrackingDirection.Axial => AxialTrackingDirectionToMotionTypeDto(motionTypes),
            PointTrackingDirection.Transversal => TransversalTrackingDirectionToMotionTypeDto(motionTypes),
            _ => throw new ArgumentOutOfRangeException(nameof(direction), direction, null)
        };


    }

    private static MotionType OriginalTrackingDirectionToMotionTypeDto(MotionTypes motionTypes)
    {
        return motionTypes switch
        {
            MotionTypes.Original => MotionType.ScaledOmnidirectional,
            MotionTypes.AxialOrTransversal => MotionType.Omnidirectional,
            MotionTypes.All => MotionType.Any,
            _ => throw new ArgumentOutOfRangeException(nameof(motionTypes), motionTypes, null)
        };
    }

    /// <summary>
    /// All has no case here: every DTO value that maps to All also maps to the Original direction.
    /// </summary>
    private static MotionType AxialTrackingDirectionToMotionTypeDto(MotionTypes motionTypes)
    {
        return motionTypes switch
        {
            MotionTypes.Original => MotionType.ScaledAxial,
            MotionTypes.AxialOrTransversal => MotionType.Axial,
            _ => throw new ArgumentOutOfRangeException(nameof(motionTypes), motionTypes, null)
        };
    }

    private static MotionType TransversalTrackingDirectionToMotionTypeDto(MotionTypes motionTypes)
    {
        return motionTypes switch
        {
            MotionTypes.Original => MotionType.ScaledTransversal,
            MotionTypes.AxialOrTransversal => MotionType.Transversal,
            _ => throw new ArgumentOutOfRangeException(nameof(motionTypes), motionTypes, null)
        };
    }
    #endregion

    #region Probe Detection Options

    /// <summary>
    /// A null dto matches no type pattern and reaches the discard arm, so it throws
    /// ArgumentOutOfRangeException. Each arm's variable has the subtype's static type, so the call
    /// binds to the typed overload rather than recursing.
    /// </summary>
    internal static IProbeDetectionOptions ProbeDetectionOptionsDtoToDomain(this ProbeDetectionOptionsDto dto)
    {
        return dto switch
        {
            CirclePairDetectionOptionsDto circlePairDto => ProbeDetectionOptionsDtoToDomain(circlePairDto),
            SpecimenAiDetectionOptionsDto specimenAiDto => ProbeDetectionOptionsDtoToDomain(specimenAiDto),
            _ => throw new ArgumentOutOfRangeException(nameof(dto), dto, null)
        };
    }

    /// <summary>
    /// Dispatches on the runtime type in the same way as the DTO-to-domain method, so null and
    /// unknown implementations throw.
    /// </summary>
    internal static ProbeDetectionOptionsDto ProbeDetectionOptionsToDto(this IProbeDetectionOptions domain)
    {
        return domain switch
        {
            CirclePairDetectionOptions circlePairDomain => ProbeDetectionOptionsToDto(circlePairDomain),
            SpecimenAiDetectionOptions specimenAiDomain => ProbeDetectionOptionsToDto(specimenAiDomain),
            _ => throw new ArgumentOutOfRangeException(nameof(domain), domain, null)
        };
    }

    internal static CirclePairDetectionOptions ProbeDetectionOptionsDtoToDomain(this CirclePairDetectionOptionsDto dto)
    {
        // The nested circle options are converted first and passed in with the other positional
        // arguments, which must match the constructor order.
        return new CirclePairDetectionOptions(dto.DetectAtStart, dto.MaintainsL0, CircleDetectionOptionsDtoToDomain(dto.CircleDetectionOptions));
    }

    internal static CirclePairDetectionOptionsDto ProbeDetectionOptionsToDto(CirclePairDetectionOptions domain)
    {
        return new CirclePairDetectionOptionsDto
        {
            DetectAtStart = domain.DetectAtStart,
            MaintainsL0 = domain.MaintainsL0,
            CircleDetectionOptions = CircleDetectionOptionsToDto(domain.CircleDetectionOptions)
        };
    }

    internal static CircleDetectionOptions CircleDetectionOptionsDtoToDomain(this CircleDetectionOptionsDto dto)
    {
        return new CircleDetectionOptions(dto.CircleDiameter, dto.SearchDistanceMultiplier, dto.CircleTolerancePx, dto.LowContrast);
    }

    internal static CircleDetectionOptionsDto CircleDetectionOptionsToDto(CircleDetectionOptions domain)
    {
        return new CircleDetectionOptionsDto
        {
            CircleDiameter = domain.CircleDiameter,
            SearchDistanceMultiplier = domain.SearchDistanceMultiplier,
            CircleTolerancePx = domain.CircleTolerancePx,
            LowContrast = domain.LowContrast
        };
    }

    internal static SpecimenAiDetectionOptions ProbeDetectionOptionsDtoToDomain(this SpecimenAiDetectionOptionsDto dto)
    {
        // DetectAtStart is the only setting carried for AI-based detection, in both directions.
        return new SpecimenAiDetectionOptions(dto.DetectAtStart);
    }

    internal static SpecimenAiDetectionOptionsDto ProbeDetectionOptionsToDto(SpecimenAiDetectionOptions domain)
    {
        return new SpecimenAiDetectionOptionsDto
        {
            DetectAtStart = domain.DetectAtStart
        };
    }
    #endregion

    #region Specimen Options

    internal static TensileTrackerOptionsDto MapTensileTrackerOptionsToDto(TensileTrackerOptions domain)
    {
        return new TensileTrackerOptionsDto
        {
            PointPredictionEnabled = domain.PointPredictionEnabled,
            SpatialPoints = domain.SpatialPoints,
            TemporalHistoryFrames = domain.TemporalHistoryFrames,
            ProbativePeriod = domain.ProbativePeriod,
            OutlierCorrectionEnabled = domain.OutlierCorrectionEnabled,
            VelocityThresholdPxPerFrame = domain.VelocityThresholdPxPerFrame
        };
    }

    /// <summary>
    /// A null DTO yields default-constructed TensileTrackerOptions instead of throwing.
    /// </summary>
    internal static TensileTrackerOptions MapTensileTrackerDtoToDomain(this TensileTrackerOptionsDto dto)
    {
        if (dto == null)
            return new TensileTrackerOptions();

        return new TensileTrackerOptions
        {
            PointPredictionEnabled = dto.PointPredictionEnabled,
            SpatialPoints = dto.SpatialPoints,
            TemporalHistoryFrames = dto.TemporalHistoryFrames,
            ProbativePeriod = dto.ProbativePeriod,
            OutlierCorrectionEnabled = dto.OutlierCorrectionEnabled,
            VelocityThresholdPxPerFrame = dto.VelocityThresholdPxPerFrame
        };
    }

    /// <summary>
    /// DetectEdgesAtStart is not on EdgeDetectionOptions, so the caller supplies it. The reverse
    /// mapping drops it.
    /// </summary>
    internal static EdgeDetectionOptionsDto MapEdgeDetectorOptionsToDto(EdgeDetectionOptions domain, bool detectEdgesAtStart)
    {
        return new EdgeDetectionOptionsDto
        {
            DetectEdgesAtStart = detectEdgesAtStart,
            MinGradientForEdge = domain.MinGradientForEdge,
            WidthCorrectionFactor = domain.WidthCorrectionFactor,
            ShowDetectionRange = domain.ShowDetectionRange
        };
    }

    internal static EdgeDetectionOptions MapEdgeDetectionOptionsDtoToDomain(this EdgeDetectionOptionsDto dto)
    {
        return new EdgeDetectionOptions
        {
            MinGradientForEdge = dto.MinGradientForEdge,
            WidthCorrectionFactor = dto.WidthCorrectionFactor,
            ShowDetectionRange = dto.ShowDetectionRange
        };
    }
    #endregion

}
