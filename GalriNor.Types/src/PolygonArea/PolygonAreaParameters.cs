/*
 * Settings for polygon area generation: a mutable bag of options with property defaults, plus one
 * factory per PolygonAreaGeneratorType. CreateForType maps an enum value to its factory. The
 * TriangulatedTriangles and both inner-regular factories change only GeneratorType from the
 * defaults. Both no-boundary factories also switch off edge dividers and conforming Delaunay and
 * set the minimum triangle angle to 0. Every factory call returns a new instance, so callers can
 * adjust it freely.
 */
using System;
using JetBrains.Annotations;

namespace GalriNor.Types.PolygonArea
{
    public class PolygonAreaParameters
    {
        private const double DefaultMinTriangleAngle = 25.0;
        private const int DefaultSteinerPointCount = 0;
        private const bool DefaultUseSweepLine = false;
        private const bool DefaultAddEdgeDividers = true;
        private const bool DefaultConformingDelaunay = true;
        private const bool DefaultTwoStepTriangulation = false;
        private const int DefaultSmoothingStepCount = 0;

        /// <summary>
        /// This default matches CreateForTriangulatedTriangles, so a plain new instance has the
        /// same settings as that factory's result.
        /// </summary>
        public PolygonAreaGeneratorType GeneratorType { get; set; } = PolygonAreaGeneratorType.TriangulatedTriangles;

        public bool AddEdgeDividers { get; set; } = true;

        public double MinTriangleAngle { get; set; } = DefaultMinTriangleAngle;

        public int SteinerPointCount { get; set; } = DefaultSteinerPointCount;

        public bool ConformingDelaunay { get; set; } = true;

        public bool UseSweepLine { get; set; } = DefaultUseSweepLine;

        public bool TwoStepTriangulation { get; set; } = DefaultTwoStepTriangulation;

        public int SmoothingStepCount { get; set; } = DefaultSmoothingStepCount;

        /// <summary>
        /// Enum values without a case throw ArgumentOutOfRangeException, so each new generator type
        /// needs a branch here.
        /// </summary>
        [Pure]
        public static PolygonAreaParameters CreateForType(PolygonAreaGeneratorType generatorType)
            => generatorType switch {
                PolygonAreaGeneratorType.TriangulatedTriangles
                => CreateForTriangulatedTriangles(),
                PolygonAreaGeneratorType.InnerRegularEquilateralTriangles
                => CreateForInnerRegularEquilateralTriangles(),
                PolygonAreaGeneratorType.InnerRegularRightAngledTriangles
                => CreateForInnerRegularRightAngledTriangles(),
                PolygonAreaGeneratorType.NoBoundaryRegularEquilateralTriangles
                => CreateForNoBoundaryRegularEquilateralTriangles(),
                PolygonAreaGeneratorType.NoBoundaryRegularRightAngledTriangles
                => CreateForNoBoundaryRegularRightAngledTriangles(),
                _ => throw new ArgumentOutOfRangeException(nameof(generatorType), generatorType, null)
            };

        [Pure]
        public static PolygonAreaParameters CreateForTriangulatedTriangles()
        {
            // SmoothingStepCount 0 restates the default, so only GeneratorType is set here.
            var parameters = new PolygonAreaParameters {
                GeneratorType = PolygonAreaGeneratorType.TriangulatedTriangles,
                SmoothingStepCount = 0,
            };

            return parameters;
        }

        [Pure]
        public static PolygonAreaParameters CreateForInnerRegularEquilateralTriangles()
        {
            // Keeps edge dividers, the 25 minimum angle and conforming Delaunay from the defaults.
            var parameters = new PolygonAreaParameters {
                GeneratorType = PolygonAreaGeneratorType.InnerRegularEquilateralTriangles,
                SmoothingStepCount = 0,
            };

            return parameters;
        }

        [Pure]
        public static PolygonAreaParameters CreateForInnerRegularRightAngledTriangles()
        {
            // Same settings as the inner equilateral case apart from GeneratorType.
            var parameters = new PolygonAreaParameters {
                GeneratorType = PolygonAreaGeneratorType.InnerRegularRightAngledTriangles,
                SmoothingStepCount = 0,
            };

            return parameters;
        }

        [Pure]
        public static PolygonAreaParameters CreateForNoBoundaryRegularEquilateralTriangles()
        {
            // TwoStepTriangulation false and SmoothingStepCount 0 restate defaults. The changes
            // from the defaults are the disabled edge dividers and conforming Delaunay and the
            // zero minimum angle.
            var parameters = new PolygonAreaParameters {
                GeneratorType = PolygonAreaGeneratorType.NoBoundaryRegularEquilateralTriangles,
                AddEdgeDividers = false,
                MinTriangleAngle = 0,
                TwoStepTriangulation = false,
                ConformingDelaunay = false,
                SmoothingStepCount = 0,
            };

            return parameters;
        }

        [Pure]
        public static PolygonAreaParameters CreateForNoBoundaryRegularRightAngledTriangles()
        {
            // Identical to the equilateral no-boundary settings apart from GeneratorType.
            var parameters = new PolygonAreaParameters {
                GeneratorType = PolygonAreaGeneratorType.NoBoundaryRegularRightAngledTriangles,
                AddEdgeDividers = false,
                MinTriangleAngle = 0,
                TwoStepTriangulation = false,
                ConformingDelaunay = false,
                SmoothingStepCount = 0,
            };

            return parameters;
        }
    }
}
