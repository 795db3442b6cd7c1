/*
 * Describes an area probe as a polygon outline with optional holes and optional user-placed
 * points, together with display, averaging, detection and licensing settings, and turns that
 * geometry into a mesh through an injected layout service. The constructor and data-contract
 * deserialization both end in PostInitialize, which upgrades older 2D fields, fills defaults and
 * builds a mesh cache around CreateMesh. Later point edits reset that cache, while parameter
 * updates store a ready mesh in it directly. After deserialization, SetValuesOnDeserialized must
 * supply the layout service before the mesh is built. Static helpers list the computed and map
 * value types offered for a given strain and 3D combination.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Settings;
using GalriNor.Common.Deformations;
using GalriNor.Common.LinearAlgebra.RobustRegression;
using GalriNor.Types;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.PolygonArea;
using Utils.Common;
using Utils.Common.Extensions;
using WpfCanvas.ProbeServices;
using Utils.Logger;
using Sentinel.Licensing;

namespace Privenex.Domain.Probes.Reference
{
    /// <summary>
    /// The contract name and empty namespace are what stored data is matched against, so changing
    /// either stops existing stored probes from loading.
    /// </summary>
    [DataContract( Name = "DicAreaProbe", Namespace = "" )]
    public class DicAreaProbe : Probe
    {
        /// <summary>
        /// Smallest vertex count accepted for an ellipse outline. Both ellipse count setters throw
        /// below it, and PostInitialize replaces smaller values with the defaults below.
        /// </summary>
        private const int MinEllipsePoints = 4;
        public const int DefaultMainEllipsePoints = 36;
        public const int DefaultHoleEllipsePoints = 12;

        private static readonly ILogger Log = LogManager.GetLogger( typeof( DicAreaProbe ) );
        /// <summary>
        /// Static, so one lock is shared by every probe instance. It guards the read of the cached
        /// mesh in Mesh.
        /// </summary>
        private static readonly object _cachedMeshLock = new object();

        #region DataMember Legacy

        /// <summary>
        /// Written in OnSerializing with the current mesh point count so that it appears in stored
        /// output, and cleared again after deserializing. Nothing in this class reads it.
        /// </summary>
        [DataMember( Name = "MeshPointCount", IsRequired = false, Order = 90 )]
        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        [SuppressMessage( "ReSharper", "IdentifierTypo" )]
        [SuppressMessage( "ReSharper", "UnusedMember.Local" )]
        private int? _meshPointCountForExternalUseOnly;

        /// <summary>
        /// Older 2D outline. When present after deserialization, PostInitialize converts it to
        /// _polygonVertices with 0 as the extra coordinate and then clears it, taking precedence
        /// over any 3D outline read alongside it.
        /// </summary>
        [DataMember( Name = "PolygonVertices", IsRequired = false, Order = 10 )]
        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        [SuppressMessage( "ReSharper", "IdentifierTypo" )]
        private Point2D[] _polygonVerticesLegacy;

        /// <summary>
        /// Older 2D custom points, converted and cleared by PostInitialize the same way as the
        /// legacy outline. They override any stored 3D custom points.
        /// </summary>
        [DataMember( Name = "CustomPoints", IsRequired = false, Order = 11 )]
        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        [SuppressMessage( "ReSharper", "IdentifierTypo" )]
        private Point2D[] _customPointsLegacy;

        /// <summary>
        /// Older single flag for both shapes. PostInitialize maps true to Free and false to
        /// Rectangle for MainShape and HoleShape alike, overriding stored shapes, then clears it.
        /// </summary>
        [DataMember( Name = "FreeEdit", IsRequired = false, Order = 43 )]
        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        private bool? _freeEditLegacy;

        #endregion

        /// <summary>
        /// Current outline. PostInitialize gives it no empty fallback, so it stays null if neither
        /// this nor the legacy field was stored.
        /// </summary>
        [DataMember( Name = "PolygonVertices3D", IsRequired = false, Order = 12 )]
        private Point3D[] _polygonVertices;

        [DataMember( Name = "CustomPoints3D", IsRequired = false, Order = 13 )]
        private Point3D[] _customPoints;

        /// <summary>
        /// One array per hole; the constructor requires at least 3 vertices for each.
        /// TransformAllPoints edits these inner arrays in place.
        /// </summary>
        [DataMember( Name = "HoleVertices3D", IsRequired = false, Order = 14 )]
        private Point3D[][] _holeVertices;
        
        /// <summary>
        /// Not a data member, so it is null after deserialization until SetValuesOnDeserialized
        /// supplies it. CreateMesh depends on it.
        /// </summary>
        private IDicAreaLayoutService _layoutService;

        [SuppressMessage( "ReSharper", "InconsistentlySynchronizedField" )]
        private CachedValue<PolygonAreaResults> _cachedMesh;

        public override ProbeType Type => ProbeType.DicAreaProbe;

        public override bool IsBackwardsComputationSupported => true;

        /// <summary>
        /// Counts mesh points rather than outline vertices, and goes through Mesh, so reading it
        /// may build the mesh.
        /// </summary>
        public override int ReferencePointCount => ReferencePoints.Count;

        /// <summary>
        /// Returns the live array: in-place edits by TransformAllPoints show through, while methods
        /// that assign a new array leave a list already handed out unchanged.
        /// </summary>
        public IReadOnlyList<Point3D> PolygonVertices => _polygonVertices;

        public IReadOnlyList<Point3D> CustomPoints => _customPoints;
        public IReadOnlyList<IReadOnlyList<Point3D>> HoleVertices => _holeVertices;

        /// <summary>
        /// Required members must be present in stored data or deserialization fails. A value below
        /// 3 read from data is raised to 3 by PostInitialize.
        /// </summary>
        [DataMember( Name = "ApproximatePointCount", IsRequired = true, Order = 20 )]
        public int ApproximatePointCount { get; private set; }

        [DataMember( Name = "AreaMeshType", IsRequired = true, Order = 21 )]
        public PolygonAreaGeneratorType AreaMeshType { get; private set; }

        [DataMember( Name = "SmoothingStepCount", IsRequired = true, Order = 22 )]
        public int SmoothingStepCount { get; private set; }

        /// <summary>
        /// These are the mesh points, not the outline vertices, so reading them may trigger mesh
        /// creation.
        /// </summary>
        public IReadOnlyList<Point3D> ReferencePoints => Mesh.Points;

        public PolygonAreaResults Mesh
        {
            [SuppressMessage( "ReSharper", "InconsistentlySynchronizedField" )]
            get
            {
                // Throws ArgumentNullException when the cache was never created or yields null,
                // instead of returning null.
                lock ( _cachedMeshLock ) { return _cachedMesh?.Value ?? throw new ArgumentNullException( nameof(_cachedMesh) ); }
            }
        }

        [DataMember( Name = "TensorType", IsRequired = true, Order = 30 )]
        public TensorType TensorType { get; set; }

        /// <summary>
        /// Stored under the name AreHolesFilled. The Name, not the property name, must match stored
        /// data.
        /// </summary>
        [DataMember( Name = "AreHolesFilled", IsRequired = true, Order = 31 )]
        public bool AreGapsFilled { get; set; }

        [DataMember( Name = "AveragingPointCount", IsRequired = true, Order = 32 )]
        public int AveragingPointCount { get; set; }

        [DataMember( Name = "RegressionType", IsRequired = false, Order = 33 )]
        public RobustRegressionType RegressionType { get; set; }

        [DataMember( Name = "MapValueType", IsRequired = true, Order = 40 )]
        public MapValueType MapValueType { get; set; }

        /// <summary>
        /// Stored as MinMapValue; the maximum below is likewise stored as MaxMapValue.
        /// </summary>
        [DataMember( Name = "MinMapValue", IsRequired = true, Order = 41 )]
        public double CustomMinMapValue { get; set; }

        [DataMember( Name = "MaxMapValue", IsRequired = true, Order = 42 )]
        public double CustomMaxMapValue { get; set; }

        /// <summary>
        /// Stored as ShowMesh.
        /// </summary>
        [DataMember( Name = "ShowMesh", IsRequired = false, Order = 44 )]
        public bool ShowWireframe { get; set; }

        [DataMember( Name = "ShowContours", IsRequired = false, Order = 45 )]
        public bool ShowContours { get; set; }

        [DataMember( Name = "MapScaleRangeType", IsRequired = false, Order = 46 )]
        public MapScaleRangeType MapScaleRangeType { get; set; }

        [DataMember( Name = "UsesCustomPoints", IsRequired = false, Order = 47 )]
        public bool UsesCustomPoints { get; set; }

        [DataMember( Name = "HideColorMap", IsRequired = false, Order = 48 )]
        public bool HideColorMap { get; set; }

        [DataMember( Name = "MainShape", IsRequired = false, Order = 80 )]
        public DicAreaPolygonShape MainShape { get; set; }

        [DataMember( Name = "HoleShape", IsRequired = false, Order = 81 )]
        public DicAreaPolygonShape HoleShape { get; set; }

        /// <summary>
        /// A stored value below 4 makes this setter throw during deserialization. A missing value
        /// leaves the field at 0, which PostInitialize replaces with 36.
        /// </summary>
        [DataMember( Name = "MainEllipsePointCount", IsRequired = false, Order = 82 )]
        public int MainEllipsePointCount
        {
            get => _mainEllipsePointCount;
            set
            {
                if ( value < MinEllipsePoints )
                    throw new ArgumentOutOfRangeException( nameof(MainEllipsePointCount), value, $"Must be at least {MinEllipsePoints}." );

                _mainEllipsePointCount = value;
            }
        }

        /// <summary>
        /// Same rule as the main count. A missing value becomes 12 in PostInitialize.
        /// </summary>
        [DataMember( Name = "HoleEllipsePointCount", IsRequired = false, Order = 83 )]
        public int HoleEllipsePointCount
        {
            get => _holeEllipsePointCount;
            set
            {
                if ( value < MinEllipsePoints )
                    throw new ArgumentOutOfRangeException( nameof(HoleEllipsePointCount), value, $"Must be at least {MinEllipsePoints}." );

                _holeEllipsePointCount = value;
            }
        }

        [DataMember( Name = "ScaleIsVertical", IsRequired = false, Order = 50 )]
        public bool ScaleIsVertical { get; set; }

        /// <summary>
        /// Position is determined by left-top corner of color scale rectangle.
        /// </summary>
        [DataMember( Name = "ScaleWindowRelativePosition", IsRequired = false, Order = 51 )]
        public Point2D? ScaleWindowRelativePosition { get; set; }

        [DataMember( Name = "ColorScaleType", IsRequired = false, Order = 52 )]
        public DicAreaColorScaleType ColorScaleType { get; set; }

        [DataMember( Name = "DiscreteColorScaleSteps", IsRequired = false, Order = 53 )]
        public int DiscreteColorScaleSteps { get; set; }
        
        [DataMember( Name = "DetectedPointSpacingPx", IsRequired = false, Order = 60 )]
        public int DetectedPointSpacingPx { get; set; }

        [DataMember( Name = "PatternQuality", IsRequired = false, Order = 61 )]
        public double PatternQuality { get; set; }

        [DataMember( Name = "ClusteringFactor", IsRequired = false, Order = 62 )]
        public double ClusteringFactor { get; set; }

        [DataMember( Name = "MaximumBoundaryDistancePx", IsRequired = false, Order = 63 )]
        public int MaximumBoundaryDistancePx { get; set; }

        [DataMember( Name = "DetectionMode", IsRequired = false, Order = 64 )]
        public MeshDetectionMode DetectionMode { get; set; }

        /// <summary>
        /// Pairs each type with whether it applies, keeps the applicable ones and sorts them by
        /// enum value, so the array order does not matter. Strain types need includeStrains, Z and
        /// XYZ types need include3D, and XY types appear only without it. Example: 2D without
        /// strains yields the twelve X, Y, Rho and Phi avg/min/max types, MaxDeltaLength and the
        /// three XY types, 16 in all; 3D with strains yields 34.
        /// </summary>
        public static IReadOnlyCollection<ComputedValueType> DicAreaComputedValueTypes( bool includeStrains, bool include3D )
            => new[]
               {
                    (ComputedValueType.AreaAvgE1Percent, includeStrains),
                    (ComputedValueType.AreaMinE1Percent, includeStrains),
                    (ComputedValueType.AreaMaxE1Percent, includeStrains),
                    (ComputedValueType.AreaAvgE2Percent, includeStrains),
                    (ComputedValueType.AreaMinE2Percent, includeStrains),
                    (ComputedValueType.AreaMaxE2Percent, includeStrains),
                    (ComputedValueType.AreaAvgDeltaX, true),
                    (ComputedValueType.AreaMinDeltaX, true),
                    (ComputedValueType.AreaMaxDeltaX, true),
                    (ComputedValueType.AreaAvgDeltaY, true),
                    (ComputedValueType.AreaMinDeltaY, true),
                    (ComputedValueType.AreaMaxDeltaY, true),
                    (ComputedValueType.AreaAvgExyPercent, includeStrains),
                    (ComputedValueType.AreaMinExyPercent, includeStrains),
                    (ComputedValueType.AreaMaxExyPercent, includeStrains),
                    (ComputedValueType.AreaAvgExPercent, includeStrains),
                    (ComputedValueType.AreaMinExPercent, includeStrains),
                    (ComputedValueType.AreaMaxExPercent, includeStrains),
                    (ComputedValueType.AreaAvgEyPercent, includeStrains),
                    (ComputedValueType.AreaMinEyPercent, includeStrains),
                    (ComputedValueType.AreaMaxEyPercent, includeStrains),
                    (ComputedValueType.AreaAvgDeltaRho, true),
                    (ComputedValueType.AreaMinDeltaRho, true),
                    (ComputedValueType.AreaMaxDeltaRho, true),
                    (ComputedValueType.AreaAvgDeltaPhi, true),
                    (ComputedValueType.AreaMinDeltaPhi, true),
                    (ComputedValueType.AreaMaxDeltaPhi, true),
                    (ComputedValueType.MaxDeltaLength, true),
                    (ComputedValueType.AreaAvgDeltaZ, include3D),
                    (ComputedValueType.AreaMinDeltaZ, include3D),
                    (ComputedValueType.AreaMaxDeltaZ, include3D),
                    (ComputedValueType.AreaAvgDeltaXYZ, include3D),
                    (ComputedValueType.AreaMinDeltaXYZ, include3D),
                    (ComputedValueType.AreaMaxDeltaXYZ, include3D),
                    (ComputedValueType.AreaAvgDeltaXY, !include3D),
                    (ComputedValueType.AreaMinDeltaXY, !include3D),
                    (ComputedValueType.AreaMaxDeltaXY, !include3D)
               }.Where( o => o.Item2 )
                .Select( o => o.Item1 )
                .OrderBy( o => o )
                .ToList();

        /// <summary>
        /// Same filtering as above. 2D without strains gives 10 map types (the nine always-on ones
        /// plus DeltaXY); 3D with strains gives 17.
        /// </summary>
        public static IReadOnlyCollection<MapValueType> DicAreaMapValueTypes( bool includeStrains, bool include3D )
            => new[]
               {
                    (MapValueType.E1Percent, includeStrains),
                    (MapValueType.E2Percent, includeStrains),
                    (MapValueType.PositionX, true),
                    (MapValueType.PositionY, true),
                    (MapValueType.DeltaX, true),
                    (MapValueType.DeltaY, true),
                    (MapValueType.ExPercent, includeStrains),
                    (MapValueType.EyPercent, includeStrains),
                    (MapValueType.ExyPercent, includeStrains),
                    (MapValueType.DeltaLength, true),
                    (MapValueType.PositionRho, true),
                    (MapValueType.PositionPhi, true),
                    (MapValueType.DeltaRho, true),
                    (MapValueType.DeltaPhi, true),
                    (MapValueType.PositionZ, include3D),
                    (MapValueType.DeltaZ, include3D),
                    (MapValueType.DeltaXYZ, include3D),
                    (MapValueType.DeltaXY, !include3D)
               }.Where( o => o.Item2 )
                .Select( o => o.Item1 )
                .OrderBy( o => o )
                .ToList();

        /// <summary>
        /// Answers false for every type.
        /// </summary>
        public static bool CanDicAreaValueTypeBeAveraged( ComputedValueType c )
            => false;

        internal override bool DerivativesComputed => false;

        /// <summary>
        /// Depends on StrainValuesSupported, which CheckLicenseOnLoaded sets, and on Is3D, so the
        /// result can change after the license check.
        /// </summary>
        public override IReadOnlyCollection<ComputedValueType> SupportedValueTypes
            => DicAreaComputedValueTypes( StrainValuesSupported, Is3D );

        /// <summary>
        /// Starts true. Deserialization skips this initializer, which is why OnDeserializing sets
        /// it again.
        /// </summary>
        internal bool StrainValuesSupported { get; private set; } = true;
        private int _mainEllipsePointCount;
        private int _holeEllipsePointCount;

        public DicAreaProbe(
            string id,
            bool is3D,
            string lengthUnitName,
            IReadOnlyCollection<Point3D> polygonVertices,
            IReadOnlyCollection<Point3D> customPoints,
            IReadOnlyCollection<IReadOnlyCollection<Point3D>> holeVertices,
            int approximatePointCount,
            PolygonAreaGeneratorType areaMeshType,
            int smoothingStepCount,
            IDicAreaLayoutService layoutService )
            : base(
                id,
                is3D,
                lengthUnitName)
        {
            // Each failing check throws before any field is set: fewer than 3 outline vertices,
            // any hole under 3 vertices, an approximate count under 3, or a negative smoothing
            // count.
            if ( polygonVertices.Count < 3 )
                throw new ArgumentOutOfRangeException( nameof(polygonVertices), $"At least 3 polygon vertices needed, got {polygonVertices.Count}." );
            if ( holeVertices.Any( hole => hole.Count < 3 ) )
                throw new ArgumentOutOfRangeException( nameof(holeVertices), $"At least 3 polygon vertices needed for each hole." );
            if ( approximatePointCount < 3 )
                throw new ArgumentOutOfRangeException( nameof(approximatePointCount) );
            if ( smoothingStepCount < 0 )
                throw new ArgumentOutOfRangeException( nameof(smoothingStepCount) );

            _layoutService = layoutService ?? throw new ArgumentNullException( nameof(layoutService) );

            // ToArray copies the caller's collections, so later changes to them do not reach the
            // probe.
            _polygonVertices = polygonVertices.ToArray();
            _customPoints = customPoints.ToArray();
            _holeVertices = holeVertices.Select( hole => hole.ToArray() ).ToArray();

            ApproximatePointCount = approximatePointCount;
            AreaMeshType = areaMeshType;
            SmoothingStepCount = smoothingStepCount;

            // Fills defaults for members the constructor does not set, such as AveragingPointCount
            // becoming 7 and DetectedPointSpacingPx 37, and then creates the mesh cache.
            PostInitialize();
        }

        /// <summary>
        /// Passes the outline and each hole through TransformPolygonIfNeeded with its shape and
        /// ellipse vertex count. It then meshes the regions either around the custom points or from
        /// ApproximatePointCount, AreaMeshType and SmoothingStepCount; the custom path ignores
        /// those three settings.
        /// </summary>
        private PolygonAreaResults CreateMesh()
        {
            var mainRegion = _layoutService.TransformPolygonIfNeeded(
                PolygonVertices.ToList(),
                MainShape.ConvertTo<PolygonShape>(),
                MainEllipsePointCount );

            var holeRegions = HoleVertices
                              .Select( hole => _layoutService.TransformPolygonIfNeeded(
                                   hole.ToList(),
                                   HoleShape.ConvertTo<PolygonShape>(),
                                   HoleEllipsePointCount ) )
                              .ToList();

            // With custom points enabled but none stored, an empty list is passed, since
            // PostInitialize replaces null with an empty array.
            if ( UsesCustomPoints )
                return _layoutService.CreateMesh( mainRegion, holeRegions, CustomPoints );

            return _layoutService.CreateMesh( ApproximatePointCount, mainRegion, holeRegions, AreaMeshType, SmoothingStepCount );
        }

        /// <summary>
        /// Returns true only when the feature matching Is3D is available and the probe either has
        /// no strain computed values or strain values are supported. Each failing part logs its own
        /// warning.
        /// </summary>
        public override bool CheckLicenseOnLoaded( ILicenseManager licenseManager )
        {
            var displaySupported = licenseManager.IsFeatureAvailable( Is3D ? Feature.DicAreaProbe3D : Feature.DicAreaProbe2D );
            StrainValuesSupported = !licenseManager.IsFeatureAvailable( Feature.AdvancedComputedValues );

            if ( !displaySupported )
            {
                var requiredLicense = Is3D ? Feature.DicAreaProbe3D : Feature.DicAreaProbe2D;
                Log.Warn( $"DIC Area probe [{Id}] cannot be used with current license. " +
                          $"Licensed feature '{requiredLicense}' is required." );
            }

            // A probe without strain computed values passes this check whatever the license says.
            var valuesSupported = !ComputedValueTypes.Any( o => o.IsStrainValue() ) || StrainValuesSupported;
            if ( !valuesSupported )
                Log.Warn( $"DIC Area probe [{Id}] contains strain computed value(s) but strain feature is not included in the current license." );

            return displaySupported && valuesSupported;
        }

        /// <summary>
        /// Runs after construction and after deserialization in a fixed order: null fallbacks,
        /// legacy upgrades, defaults, then the cache. That way the cache is built around the final
        /// settings.
        /// </summary>
        private void PostInitialize()
        {
            // Missing collections become empty arrays so later code can enumerate them without
            // null checks.
            _customPoints ??= Array.Empty<Point3D>();
            _holeVertices ??= Array.Empty<Point3D[]>();

            if ( _customPointsLegacy != null )
            {
                _customPoints = _customPointsLegacy.Select( o => new Point3D( o, 0 ) ).ToArray();
                _customPointsLegacy = null;
            }
            
            if ( _polygonVerticesLegacy != null )
            {
                _polygonVertices = _polygonVerticesLegacy.Select( o => new Point3D( o, 0 ) ).ToArray();
                _polygonVerticesLegacy = null;
            }

            if ( _freeEditLegacy.HasValue )
            {
                MainShape = _freeEditLegacy.Value ? DicAreaPolygonShape.Free : DicAreaPolygonShape.Rectangle;
                HoleShape = _freeEditLegacy.Value ? DicAreaPolygonShape.Free : DicAreaPolygonShape.Rectangle;
                _freeEditLegacy = null;
            }

            // Clamps to the constructor's ranges, because values read from data are not validated
            // on the way in.
            if ( ApproximatePointCount < 3 )
                ApproximatePointCount = 3;
            if ( SmoothingStepCount < 0 )
                SmoothingStepCount = 0;
            // A stored 2, or any value below 3, becomes 7 rather than 3.
            if ( AveragingPointCount < 3 )
                AveragingPointCount = 7;
            if ( DetectedPointSpacingPx <= 0 )
                DetectedPointSpacingPx = 37;
            if ( PatternQuality <= 0 )
                PatternQuality = 1.4;
            // Only exactly 0 is replaced; negative factors are kept.
            if ( ClusteringFactor == 0 )
                ClusteringFactor = 2.0;
            if ( DiscreteColorScaleSteps <= 0 )
                DiscreteColorScaleSteps = 6;
            // These assignments go through the setters, which accept the defaults 36 and 12.
            if (MainEllipsePointCount < MinEllipsePoints)
                MainEllipsePointCount = DefaultMainEllipsePoints;
            if (HoleEllipsePointCount < MinEllipsePoints)
                HoleEllipsePointCount = DefaultHoleEllipsePoints;

            _cachedMesh = new CachedValue<PolygonAreaResults>( CreateMesh );
        }

        /// <summary>
        /// DataContractSerializer runs no constructor or field initializer, so the default true is
        /// restored here before members are read.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing( StreamingContext context )
        {
            StrainValuesSupported = true;
        }

        /// <summary>
        /// Reading ReferencePointCount reads Mesh, so serializing needs a mesh that is stored or
        /// can be built.
        /// </summary>
        [OnSerializing]
        private void OnSerializing( StreamingContext context ) => _meshPointCountForExternalUseOnly = ReferencePointCount;

        [OnDeserialized]
        private void OnDeserialized( StreamingContext context )
        {
            // Cleared so the value read from data is not kept. The same setup the constructor uses
            // then runs.
            _meshPointCountForExternalUseOnly = null;
            PostInitialize();
        }

        /// <summary>
        /// Must be called after deserialization before the mesh is first built, because the layout
        /// service is not part of stored data.
        /// </summary>
        internal void SetValuesOnDeserialized( IDicAreaLayoutService layoutService )
        {
            _layoutService = layoutService ?? throw new ArgumentNullException( nameof(layoutService) );
        }

        /// <summary>
        /// Replaces geometry and mesh settings from the parameters and stores a mesh made from
        /// their points and triangles with a fresh PolygonAreaInfo, so CreateMesh is not called.
        /// Invalid parameters return false with nothing changed; parameters of another type fail
        /// the cast.
        /// </summary>
        protected override bool TryUpdateProbeInternal( ProbeParameters parameters )
        {
            if ( parameters == null )
                throw new ArgumentNullException( nameof(parameters) );
            if ( !parameters.IsValid() )
                return false;

            var ps       = (DicAreaProbeParameters)parameters;
            _polygonVertices = ps.PolygonVertices.ToArray();
            _customPoints = ps.CustomPoints.ToArray();
            _holeVertices = ps.HoleVertices.Select( hole => hole.ToArray() ).ToArray();

            ApproximatePointCount = ps.ApproximatePointCount;
            AreaMeshType = ps.AreaMeshType;
            SmoothingStepCount = ps.SmoothingStepCount;

            // Reuses the triangle list when it already is a List; otherwise copies it.
            var triangles = ps.MeshTriangles as List<PlaneIndexedTriangle> ?? ps.MeshTriangles.ToList();
            // Checked after the fields above are assigned, so a probe without a cache throws with
            // its geometry already replaced.
            if ( _cachedMesh == null )
                throw new InvalidOperationException( "Mesh must be initialized." );
            _cachedMesh.SetValue( new PolygonAreaResults( ps.MeshPoints,
                                                          triangles,
                                                          new PolygonAreaInfo() ) );

            return true;
        }

        /// <summary>
        /// This probe has no major direction line.
        /// </summary>
        protected override Line2D? GetMajorDirectionLine() => null;

        /// <summary>
        /// Checks only outline and hole vertices, not custom points; true if any one of them maps
        /// outside.
        /// </summary>
        public override bool MapsOutsideOfImage( IPointPositionChecker checker )
            => _polygonVertices.Any( checker.MapsOutsideOfImage )        ||
               _holeVertices.Any( item => item.Any( checker.MapsOutsideOfImage ) );

        /// <summary>
        /// Uses the given rectangle scaled by 0.5 as a counter-clockwise outline and drops holes
        /// and custom points. It then sets both shapes to Rectangle, turns custom points off and
        /// resets the mesh cache. valueConverter is not read.
        /// </summary>
        public override void ResetToRectangle( Rectangle2D worldRectangle, IValueConverter valueConverter )
        {
            var rect = worldRectangle.GetScaledBy( 0.5 );
            _polygonVertices = rect.ToCcwPoints().ToPoints3D();
            _customPoints = Array.Empty<Point3D>();
            _holeVertices = Array.Empty<Point3D[]>();

            MainShape = DicAreaPolygonShape.Rectangle;
            HoleShape = DicAreaPolygonShape.Rectangle;
            UsesCustomPoints = false;

            if ( _cachedMesh == null )
                throw new InvalidOperationException( "Mesh must be initialized." );
            _cachedMesh.Reset();
        }

        /// <summary>
        /// Each point is replaced by its snapped surface point, and a point that cannot be snapped
        /// throws. The arrays are assigned one after another, so if a hole point fails, the outline
        /// and custom points are already snapped.
        /// </summary>
        public override void SnapToSurface( IDisplayCoordinatesMapper3D mapper )
        {
            _polygonVertices = _polygonVertices.Select( pt =>
                                                        {
                                                            var snappedPoint = PointPositionChecker.SnapToSurface( mapper, pt );
                                                            return snappedPoint     ??
                                                                   throw new InvalidOperationException(
                                                                       "Cannot refresh 3D position. A part of probe maps outside of image." );
                                                        } ).ToArray();

            _customPoints = _customPoints.Select( pt =>
                                                  {
                                                      var snappedPoint = PointPositionChecker.SnapToSurface( mapper, pt );
                                                      return snappedPoint ??
                                                             throw new InvalidOperationException(
                                                                 "Cannot refresh 3D position. A part of probe maps outside of image." );
                                                  } ).ToArray();

            _holeVertices = _holeVertices.Select( hole =>
                                                  {
                                                      return hole.Select( pt =>
                                                                          {
                                                                              var snappedPoint = PointPositionChecker.SnapToSurface( mapper, pt );
                                                                              return snappedPoint ??
                                                                                     throw new InvalidOperationException(
                                                                                         "Cannot refresh 3D position. A part of probe maps outside of image." );
                                                                          } )
                                                                 .ToArray();
                                                  } ).ToArray();

            if ( _cachedMesh == null )
                throw new InvalidOperationException( "Mesh must be initialized." );
            _cachedMesh.Reset();
        }

        /// <summary>
        /// Maps points in place, including the inner hole arrays, so lists already handed out by
        /// PolygonVertices and the others see the new positions.
        /// </summary>
        public override void TransformAllPoints( RigidTransform3D transform )
        {
            for ( var i = 0; i < _polygonVertices.Length; i++ )
                _polygonVertices[i] = transform.Map( _polygonVertices[i] );
            for ( var i = 0; i < _customPoints.Length; i++ )
                _customPoints[i] = transform.Map( _customPoints[i] );

            foreach ( var hole in _holeVertices )
                for ( var i = 0; i < hole.Length; i++ )
                    hole[i] = transform.Map( hole[i] );

            if ( _cachedMesh == null )
                throw new InvalidOperationException( "Mesh must be initialized." );
            _cachedMesh.Reset();
        }
        
        /// <summary>
        /// Strain map types are in percent, and the listed position and delta types are not. Any
        /// other value throws, so each new map type must be added here.
        /// </summary>
        public static bool IsUnitPercentage( MapValueType type )
        {
            switch ( type )
            {
            case MapValueType.E1Percent:
            case MapValueType.E2Percent:
            case MapValueType.ExPercent:
            case MapValueType.EyPercent:
            case MapValueType.ExyPercent:
                return true;
            case MapValueType.PositionX:
            case MapValueType.PositionY:
            case MapValueType.PositionZ:
            case MapValueType.DeltaX:
            case MapValueType.DeltaY:
            case MapValueType.DeltaZ:
            case MapValueType.DeltaLength:
            case MapValueType.PositionRho:
            case MapValueType.PositionPhi:
            case MapValueType.DeltaRho:
            case MapValueType.DeltaPhi:
            case MapValueType.DeltaXY:
            case MapValueType.DeltaXYZ:
                return false;
            default:
                throw new ArgumentOutOfRangeException( nameof(type), type, null );
            }
        }
    }
}
