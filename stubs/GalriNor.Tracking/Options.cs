// Stand-in for GalriNor.Tracking, which no registry here serves: the tracking options (template size, search distance, motion kinds) gathered per group of points.
using System.Runtime.Serialization;
using GalriNor.Calibration.Mono2D.PerspectiveEvaluator;
using GalriNor.Types.Geometry;

namespace GalriNor.Tracking.Options
{
    [Flags]
    public enum MotionTypes
    {
        None = 0,
        MatchOnlyWithHorizontalMotion = 1,
        MatchOnlyWithReversedHorizontalMotion = 2,
        MatchOnlyWithBracingHorizontalMotion = 4,
        MatchOnlyWithVerticalMotion = 8,
        MatchOnlyWithReversedVerticalMotion = 16,
        MatchOnlyWithBracingVerticalMotion = 32,
        DecideMotionTypeIndependentlyForMatching = 64,
        DecideMotionTypeIndependentlyForLocalViews = 128,
        Original = MatchOnlyWithHorizontalMotion | MatchOnlyWithReversedHorizontalMotion | MatchOnlyWithVerticalMotion | MatchOnlyWithReversedVerticalMotion,
        AxialOrTransversal = MatchOnlyWithBracingHorizontalMotion | MatchOnlyWithBracingVerticalMotion,
        All = Original | AxialOrTransversal,
    }

    [DataContract(Name = "SubpixelConfig", Namespace = "")]
    public partial class SubpixelConfig
    {
        [DataMember] public double GradientScaleFactor { get; set; }
        [DataMember] public int FilterLength { get; set; }
    }

    /// <summary>Template matched around each point and the motions it may take.</summary>
    [DataContract(Name = "PointOptions", Namespace = "")]
    public class PointOptions
    {
        public PointOptions(Size2I templateSize, MotionTypes motionTypes)
        {
            TemplateSize = templateSize;
            MotionTypes = motionTypes;
        }

        [DataMember] public Size2I TemplateSize { get; private set; }
        [DataMember] public MotionTypes MotionTypes { get; private set; }
    }

    public class TranslationOptions
    {
        /// <summary>Farthest a point is searched from its last position, in pixels.</summary>
        public int MaxSearchDistance { get; set; } = 20;
    }

    /// <summary>Options shared by a run of consecutive points.</summary>
    public class OptionsGroup
    {
        public OptionsGroup(int pointCount) { PointCount = pointCount; }
        public int PointCount { get; }
        public PointOptions Common { get; set; } = new PointOptions(new Size2I(21, 21), MotionTypes.None);
        public TranslationOptions Translation { get; } = new TranslationOptions();
    }

    /// <summary>The groups of points a tracker follows, in order, with the options common to all.</summary>
    public class OptionsGroupManager
    {
        private readonly List<OptionsGroup> _groups = new();

        public IReadOnlyList<OptionsGroup> Groups => _groups;
        public SubpixelConfig SubpixelConfig { get; set; } = new SubpixelConfig();

        /// <summary>Frames after which a lost point is searched again; -1 never.</summary>
        public int LostSearchPeriod { get; set; } = 10;

        public int ThreadCount { get; set; } = -1;
        public int? PointIndexForTrackedPositionsPx { get; set; }
        public PerspectiveCorrectionOptions PerspectiveCorrection { get; set; }

        public OptionsGroup AddGroup(int pointCount)
        {
            var group = new OptionsGroup(pointCount);
            _groups.Add(group);
            return group;
        }

        public int GetTotalPointCount() => _groups.Sum(g => g.PointCount);

        /// <summary>The options of the group holding point <paramref name="index"/>.</summary>
        public OptionsGroup GetGroupOfPoint(int index)
        {
            foreach (var g in _groups)
            {
                if (index < g.PointCount) return g;
                index -= g.PointCount;
            }
            throw new ArgumentOutOfRangeException(nameof(index));
        }
    }
}
