// Stand-in for GalriNor.Tracking, which no registry here serves: the option members that Privenex.Application's method assemblers read and write (subpixel constraints, gradient kind, stereo matcher limits); plain data.
using System.Runtime.Serialization;

namespace GalriNor.Tracking.Gradient
{
    public enum GradientComputationMethod { GaussianDerivativeFilter, AntiAliasing }
}

namespace GalriNor.Tracking.Options
{
    [DataContract(Name = "SubpixelConstraints", Namespace = "")]
    public class SubpixelConstraints
    {
        [DataMember] public double MaxNoiseResidualPerPixel { get; set; } = 10;
        [DataMember] public double MaxPositionSigmaPx { get; set; } = 0.5;
    }

    public partial class SubpixelConfig
    {
        [DataMember] public SubpixelConstraints Constraints { get; set; } = new SubpixelConstraints();
        [DataMember] public GalriNor.Tracking.Gradient.GradientComputationMethod GradientMethod { get; set; }
    }
}

namespace GalriNor.Tracking.Search.Stereo
{
    public class TemplateVariationOptions
    {
        public bool TryComplexTransforms { get; set; }
    }

    public class RefiningOptions
    {
        public GalriNor.Tracking.Options.SubpixelConfig Config { get; set; } = new GalriNor.Tracking.Options.SubpixelConfig();
    }

    public partial class MatcherOptions
    {
        public TemplateVariationOptions TemplateVariation { get; set; } = new TemplateVariationOptions();
        public RefiningOptions RefiningOptions { get; set; } = new RefiningOptions();
    }

    public partial class CorrespondenceFinderOptions
    {
        [DataMember] public int MaxDisparityChangePx { get; set; }
        [DataMember] public int MaxGlobalSearchRadiusPx { get; set; }
        [DataMember] public double MinTemplatePatternQuality { get; set; }
    }
}
