/*
 * Holds one image's state for an area probe. It stores the tracked position of each reference
 * point and the strain tensor and position data derived from them. It turns that state into
 * per-point map values, vectors and tensors, and into area-wide min, avg and max aggregates.
 * UpdatePositionsImpl is the entry point: it copies the positions, then runs the tensor and edge
 * computers, builds position data and widens the local, global and unified ranges. Aggregate reads
 * go through a per-type cache whose factories call ComputeValue, which runs GetComputedValueType,
 * GetMapValues and AggregateValues. The global ranges and the global scale modifier live on the
 * shared reference ComputedDicAreaProbe, so every tracked probe built on it reads and widens the
 * same data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;
using GalriNor.Common.Deformations;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Probes.Services;
using Utils.Common;
using Privenex.Domain.Scripts.Probes;
using Privenex.Domain.Probes.AreaSpecifics;
using GalriNor.Types.Geometry.Transforms;
using Privenex.Domain.Scripts.Probes.AreaSpecifics;
using Privenex.Domain.Vectors;

namespace Privenex.Domain.Probes
{
	/// <summary>
	/// The three per-point arrays are sized once from the reference probe's point count and share
	/// one index. Entry i of the tracked points, tensors and position data all belong to reference
	/// point i.
	/// </summary>
	internal class TrackedDicAreaProbe : TrackedProbe, IComputedDicAreaProbe, IScriptDicAreaProbe
	{
		/// <summary>
		/// Chooses which LINQ reduction AggregateValues applies to one series of map values.
		/// </summary>
		internal enum AggregationStyle
		{
			Min,
			Avg,
			Max
		}

		/// <summary>
		/// Typed backing field for Previous. The setter accepts only null or another
		/// TrackedDicAreaProbe.
		/// </summary>
		private TrackedDicAreaProbe _previous;

		/// <summary>
		/// Multiplier that turns fractions into percent. For example, a strain of 0.012 is reported
		/// as 1.2.
		/// </summary>
		private const double PercentFactor = 100;
		/// <summary>
		/// An entry is null where the point has no tracked position for the current image.
		/// </summary>
		private readonly Point3D?[] _trackedPoints;
		/// <summary>
		/// Filled by the tensor computer in UpdatePositionsImpl. Entries left null produce null map
		/// values and null vectors.
		/// </summary>
		private readonly PlaneTensor2D?[] _computedTensors;
		/// <summary>
		/// Null where either the reference point or the tracked point is missing. Built only when
		/// the computational objects exist.
		/// </summary>
		private readonly AreaPointPositionData?[] _positionData;
		/// <summary>
		/// Null when the probe was constructed without a value converter. IsDisposable reports
		/// this, and UpdatePositionsImpl refuses to compute without it.
		/// </summary>
		private readonly TensorComputer _deformationComputer;
		private readonly AreaEdgeComputer _edgeComputer;
		/// <summary>
		/// Holds one entry per computed value type registered in CreateCachedValuesDictionary.
		/// Reading a type that was never registered makes the dictionary indexer throw
		/// KeyNotFoundException.
		/// </summary>
		private readonly IDictionary<ComputedValueType, CachedValue<double?>> _cachedComputedValues;

		private readonly ComputedDicAreaProbe _referenceDicAreaProbe;
		private readonly UnifiedMinMaxValueProvider _unifiedMinMaxValueProvider;

		/// <summary>
		/// Applied only by GetLocalRange. Local ranges never pass through the global modifier.
		/// </summary>
		internal MapScaleModifier LocalMapScaleModifier { get; set; } = new MapScaleModifier
		{
			MinRangeSize = 0.01 // 1/100*100 % => no need for more precision
		};
		/// <summary>
		/// Stored on the reference probe, so a change here affects every tracked probe sharing it.
		/// GetUnifiedRange applies this modifier as well.
		/// </summary>
		internal MapScaleModifier GlobalMapScaleModifier
		{
			get => _referenceDicAreaProbe.GlobalMapScaleModifier;
			set => _referenceDicAreaProbe.GlobalMapScaleModifier = value;
		}

		/// <summary>
		/// Min and max of this probe's current image, per map type. UpdateScaleRanges overwrites an
		/// entry only when MinMax yields a result, so a type with no result keeps its earlier
		/// range.
		/// </summary>
		internal Dictionary<MapValueType, Range2D?> LocalMinMaxMapValues = new Dictionary<MapValueType, Range2D?>();

		/// <summary>
		/// True only for instances built with a value converter, which owns the deformation
		/// computer.
		/// </summary>
		public override bool IsDisposable => _deformationComputer != null;

		public override TrackedProbe Previous
		{
			get => _previous;
			set
			{
				// Null is allowed and clears the link. Any other probe type is rejected before the
				// cast, so the cast cannot fail.
				if (value != null && !(value is TrackedDicAreaProbe))
				{
					throw new ArgumentException("TrackedDicAreaProbe expected.");
				}
				_previous = (TrackedDicAreaProbe)value;
			}
		}

		public IReadOnlyList<Point3D?> ReferencePoints => _referenceDicAreaProbe.ReferencePoints;

		/// <summary>
		/// The backing array is exposed directly, so holders of this list see its entries change on
		/// the next update.
		/// </summary>
		public IReadOnlyList<Point3D?> TrackedPoints => _trackedPoints; // nullable array of (reference) points!

		/// <summary>
		/// Computed tensors (P.T.C.). Each corresponds to its reference point of ReferencePoints.
		/// </summary>
		public IReadOnlyList<PlaneTensor2D?> ComputedTensors => _computedTensors;
		
		public IReadOnlyList<AreaPointPositionData?> PositionData => _positionData;


		/// <summary>
		/// Each script property names one ComputedValueType and reads its cache entry. The type is
		/// resolved to a map series and an aggregation by GetComputedValueType.
		/// </summary>
		double? IScriptDicAreaProbe.E1PercentAvg => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaAvgE1Percent);
		double? IScriptDicAreaProbe.E1PercentMin => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMinE1Percent);
		double? IScriptDicAreaProbe.E1PercentMax => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMaxE1Percent);

		double? IScriptDicAreaProbe.E2PercentAvg => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaAvgE2Percent);
		double? IScriptDicAreaProbe.E2PercentMin => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMinE2Percent);
		double? IScriptDicAreaProbe.E2PercentMax => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMaxE2Percent);

		double? IScriptDicAreaProbe.ExyPercentAvg => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaAvgExyPercent);
		double? IScriptDicAreaProbe.ExyPercentMin => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMinExyPercent);
		double? IScriptDicAreaProbe.ExyPercentMax => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMaxExyPercent);

		double? IScriptDicAreaProbe.ExPercentAvg => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaAvgExPercent);
		double? IScriptDicAreaProbe.ExPercentMin => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMinExPercent);
		double? IScriptDicAreaProbe.ExPercentMax => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMaxExPercent);

		double? IScriptDicAreaProbe.EyPercentAvg => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaAvgEyPercent);
		double? IScriptDicAreaProbe.EyPercentMin => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMinEyPercent);
		double? IScriptDicAreaProbe.EyPercentMax => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMaxEyPercent);

		double? IScriptDicAreaProbe.MaxDeltaLength => GetCurrentDicAreaProbeValueInternal(ComputedValueType.MaxDeltaLength);

		/// <summary>
		/// The three components are read separately. If any one is null, the whole vector is null.
		/// </summary>
		Vector3D? IScriptDicAreaProbe.DeltaPositionAvg
		{
			get
			{
				var vx = GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaAvgDeltaX);
				var vy = GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaAvgDeltaY);
				var vz = GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaAvgDeltaZ);
				return vx is null || vy is null || vz is null ? null : new Vector3D(vx.Value, vy.Value, vz.Value);
			}
		}

		Vector3D? IScriptDicAreaProbe.DeltaPositionMin
		{
			get
			{
				var vx = GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMinDeltaX);
				var vy = GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMinDeltaY);
				var vz = GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMinDeltaZ);
				return vx is null || vy is null || vz is null ? null : new Vector3D(vx.Value, vy.Value, vz.Value);
			}
		}

		Vector3D? IScriptDicAreaProbe.DeltaPositionMax
		{
			get
			{
				var vx = GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMaxDeltaX);
				var vy = GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMaxDeltaY);
				var vz = GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMaxDeltaZ);
				return vx is null || vy is null || vz is null ? null : new Vector3D(vx.Value, vy.Value, vz.Value);
			}
		}

		/// <summary>
		/// The rho and phi aggregates are public members, not explicit interface members, and use
		/// the same cache path.
		/// </summary>
		public double? DeltaPositionRhoAvg => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaAvgDeltaRho);
		public double? DeltaPositionRhoMin => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMinDeltaRho);
		public double? DeltaPositionRhoMax => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMaxDeltaRho);


		public double? DeltaPositionPhiAvg => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaAvgDeltaPhi);
		public double? DeltaPositionPhiMin => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMinDeltaPhi);
		public double? DeltaPositionPhiMax => GetCurrentDicAreaProbeValueInternal(ComputedValueType.AreaMaxDeltaPhi);

		/// <summary>
		/// Looks up the range for the map type currently shown by the reference probe. The result
		/// is null if no update has produced that range yet, or if the modifier is null.
		/// </summary>
		public Range2D? GetLocalRange()
		{
			var res = LocalMinMaxMapValues.GetValueOrDefault(MapValueType);

			if (res == null)
				return null;

			return LocalMapScaleModifier?.Adjust(res.Value);
		}

		/// <summary>
		/// The global range is accumulated on the reference probe across all images that
		/// UpdateScaleRanges has seen.
		/// </summary>
		public Range2D? GetGlobalRange()
		{
			var res = _referenceDicAreaProbe.GlobalMinMaxMapValues.GetValueOrDefault(MapValueType);

			if (res == null)
				return null;

			return GlobalMapScaleModifier?.Adjust(res.Value);
		}

		/// <summary>
		/// The unified range comes from the shared provider but is adjusted with the global
		/// modifier, not a separate one.
		/// </summary>
		public Range2D? GetUnifiedRange()
		{
			var res = _unifiedMinMaxValueProvider.GetValueOrDefault(MapValueType);

			if (res == null)
				return null;

			return GlobalMapScaleModifier?.Adjust(res.Value);
		}

		public MapValueType MapValueType => _referenceDicAreaProbe.MapValueType;

		/// <summary>
		/// Pass a null valueConverter to get a data-only instance, as CreateNewInstance does for
		/// clones. Such an instance can hold copied values but cannot compute new ones.
		/// </summary>
		public TrackedDicAreaProbe(
			ComputedDicAreaProbe probe,
			UnifiedMinMaxValueProvider unifiedMinMaxValueProvider,
			IValueConverter valueConverter) : base(probe)
		{
			_referenceDicAreaProbe = probe ?? throw new ArgumentNullException(nameof(probe));
			_unifiedMinMaxValueProvider = unifiedMinMaxValueProvider ?? throw new ArgumentNullException(nameof(unifiedMinMaxValueProvider));

			// Fixes the length of all three per-point arrays. Later updates must supply exactly
			// this many positions.
			int count = probe.GetReferencePointCount();

			_trackedPoints = new Point3D?[count];
			_computedTensors = new PlaneTensor2D?[count];
			_positionData = new AreaPointPositionData?[count];
			_cachedComputedValues = CreateCachedValuesDictionary();
			if (valueConverter != null)
			{
				_deformationComputer = _referenceDicAreaProbe.CreateAreaDeformationComputer(valueConverter);
				_edgeComputer = _referenceDicAreaProbe.CreateAreaEdgeComputer();
			}
			else
			{
				// Used only for point update function, the rest will be left to default null
				_deformationComputer = null;
				_edgeComputer = null;
			}
		}

		/// <summary>
		/// Each lambda captures its own valueType, because a foreach variable is fresh on every
		/// iteration. Each cache entry therefore computes its own type.
		/// </summary>
		private IDictionary<ComputedValueType, CachedValue<double?>> CreateCachedValuesDictionary()
		{
			var result = new Dictionary<ComputedValueType, CachedValue<double?>>();
			var supportedTypes = DicAreaProbe.DicAreaComputedValueTypes(_referenceDicAreaProbe.StrainValuesSupported, ReferenceProbe.Is3D);

			foreach (var valueType in supportedTypes)
			{
				result[valueType] = new CachedValue<double?>(() => ComputeValue(valueType));
			}
			return result;
		}

		/// <summary>
		/// The clone comes from CreateNewInstance, so its arrays already have the same lengths and
		/// Array.Copy can fill them. The cache copy works only because both instances built their
		/// dictionaries from the same reference probe and therefore have the same keys; otherwise
		/// the indexer would throw.
		/// </summary>
		protected override void DeepCloneFields(TrackedProbe deepClone)
		{
			base.DeepCloneFields(deepClone);
			var clone = (TrackedDicAreaProbe)deepClone;
			clone.LocalMinMaxMapValues = LocalMinMaxMapValues.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
			Array.Copy(_trackedPoints, clone._trackedPoints, _trackedPoints.Length);
			// The display points are copied into a new array, so the clone and the source never
			// share the cache.
			clone._displayPoints = _displayPoints?.ToArray();
			Array.Copy(_computedTensors, clone._computedTensors, _computedTensors.Length);
			Array.Copy(_positionData, clone._positionData, _positionData.Length);

			foreach (var v in _cachedComputedValues)
			{
				clone._cachedComputedValues[v.Key].SetValueIfCached(v.Value);
			}
		}

		protected override TrackedProbe CreateNewInstance()
		{
			// No converter is passed, so the new instance has no computers and throws if asked to
			// compute positions.
			return new TrackedDicAreaProbe(_referenceDicAreaProbe, _unifiedMinMaxValueProvider, null);
		}

		protected internal override void ResetCachedProperties()
		{
			foreach (var item in _cachedComputedValues.Values)
				item.Reset();
		}

		/// <summary>
		/// The order of steps matters. Edge data must exist before the position data reads
		/// MaxDeltaLengths, and UpdateScaleRanges reads both tensors and position data, so it runs
		/// last. The return value is the point count.
		/// </summary>
		protected override int UpdatePositionsImpl(IReadOnlyList<Point3D?> trackedPositions, bool areComputationalObjectsCreated, bool arePositionsImported)
		{
			if (trackedPositions == null)
			{
				throw new ArgumentNullException(nameof(trackedPositions));
			}

			if (_trackedPoints.Length != trackedPositions.Count)
			{
				throw new ArgumentException("Number of reference points and provided array length must be the same.");
			}

			for (int i = 0; i < _trackedPoints.Length; i++)
			{
				_trackedPoints[i] = trackedPositions[i];
			}
			// Display points derive from the tracked points. Clearing them makes GetDisplayPoints
			// rebuild them from the new positions.
			_displayPoints = null;

			if (areComputationalObjectsCreated)
			{
				if (_deformationComputer == null || _edgeComputer == null)
				{
					throw new InvalidOperationException(
						$"{this} cannot be used for tracked position updates as " +
						"computational objects had not been created in the constructor. This means the objects had only been cloned and not created for computation.");
				}

				_deformationComputer.ComputeAndUpdate(_trackedPoints, _computedTensors);
				_edgeComputer.ComputeAndStore(_trackedPoints);

				for (int i = 0; i < _trackedPoints.Length; i++)
				{
					var refPt = this.ReferencePoints[i];
					var trackPt = _trackedPoints[i];
					// MaxDeltaLengths is indexed like the tracked points and is read after
					// ComputeAndStore has run.
					var deltaMaxes = _edgeComputer.MaxDeltaLengths;
					
					// Both points are needed to build position data. A null here makes every
					// position-based map value for that point null.
					if (refPt != null && trackPt != null) 
						_positionData[i] = new AreaPointPositionData(refPt.Value, trackPt.Value, deltaMaxes[i], ReferenceProbe.Is3D);
					else
						_positionData[i] = null;
				}

				UpdateScaleRanges();
			}
			return _trackedPoints.Length;
		}

		/// <summary>
		/// For each map type, the local range is replaced, the shared global range on the reference
		/// probe is widened, and the unified provider is extended. The loop covers every
		/// MapValueType, so GetMapValues must handle every enum member or its default branch
		/// throws.
		/// </summary>
		void UpdateScaleRanges() // called every new Image arriving
		{
			Dictionary<MapValueType, Range2D?> refMinMaxValues = _referenceDicAreaProbe.GlobalMinMaxMapValues;

			foreach (MapValueType item in Enum.GetValues(typeof(MapValueType)))
			{
				var vals = GetMapValues(item);

				var minMax = vals.MinMax();
				if (minMax is { } minMaxNN)
				{
					var newRange = new Range2D(minMaxNN.Item1, minMaxNN.Item2);

					LocalMinMaxMapValues[item] = newRange;
					var old = refMinMaxValues.GetValueOrDefault(item);
					// The first image for a type stores its range as is. Later images combine the
					// old and new ranges through Range2D.GetExtended.
					refMinMaxValues[item] = old is { } oldNN ? Range2D.GetExtended(oldNN, newRange) : newRange;
					_unifiedMinMaxValueProvider.ExtendValue(item, newRange);
				}
			}
		}

		/// <summary>
		/// Only validates movedPoints and returns the point count. The tracked points, resets and
		/// clears are not applied here.
		/// </summary>
		protected internal override int UpdateTrackerPoints(IList<Point3D?> movedPoints, IList<Point3D?> resetPoints, ICollection<int> clearIndexes)
		{
			if (movedPoints == null)
			{
				throw new ArgumentNullException(nameof(movedPoints));
			}

			return _trackedPoints.Length;
		}

		protected override void CommitLastUpdateImpl()
		{

		}

		/// <summary>
		/// Cache of motion-corrected points. It is null until first requested with a MotionRemover
		/// and is cleared by each position update.
		/// </summary>
		private Point3D?[] _displayPoints;
		/// <summary>
		/// With no MotionRemover, or with no tracked point that has a value, this returns
		/// TrackedPoints itself and caches nothing. The check then runs again on the next call.
		/// </summary>
		public IReadOnlyList<Point3D?> GetDisplayPoints()
		{
			if(MotionRemover != null && _displayPoints == null)
			{
				if(TrackedPoints.Any(pt => pt.HasValue))
				{
					_displayPoints = 
						TrackedPoints.ConvertAllToArray(pt => MotionRemover.InverseTransform(pt));
						
				}
			}
			return _displayPoints ?? TrackedPoints;
		}

		public override IEnumerable<Point3D?> EnumerateRawPositions()
		{
			return GetDisplayPoints();
		}

		/// <summary>
		/// IsAveraged is always false, and ignoreAveragingIfAny has no effect for this probe type.
		/// </summary>
		public override ComputedValue GetCurrentValue(ComputedValueType valueType, bool ignoreAveragingIfAny)
			=> new ComputedValue
			{
				IsAveraged = false,
				Value = GetCurrentDicAreaProbeValueInternal(valueType)
			};

		private double? GetCurrentDicAreaProbeValueInternal(ComputedValueType valueType) 
			=> _cachedComputedValues[valueType].Value;

		

		/// <summary>
		/// For example, AreaMaxE1Percent resolves to (E1Percent, Max). Each point's E1 value is
		/// multiplied by 100 and the largest result is returned.
		/// </summary>
		private double? ComputeValue(ComputedValueType valueType)
		{
			MapValueType type = GetComputedValueType(valueType, out AggregationStyle aggregationStyle);
			IEnumerable<double?> mappedValues = GetMapValues(type);

			return AggregateValues(aggregationStyle, mappedValues);
		}

		/// <summary>
		/// The factor is 100 for types that DicAreaProbe classes as percent units and 1 otherwise.
		/// The query is deferred, so it reads the arrays when it is enumerated, not when it is
		/// created.
		/// </summary>
		public IEnumerable<double?> GetMapValues(MapValueType type)
		{
			var factor = DicAreaProbe.IsUnitPercentage(type) ? PercentFactor : 1;

			switch (type)
			{
				case MapValueType.PositionX: return PositionData.Select(d => d == null ? null : (double?)d.Value.PositionX * factor);
				case MapValueType.PositionY: return PositionData.Select(d => d == null ? null : (double?)d.Value.PositionY * factor);
				case MapValueType.PositionZ: return PositionData.Select(d => d == null ? null : (double?)d.Value.PositionZ * factor);

				case MapValueType.PositionRho: return PositionData.Select(d => d == null ? null : (double?)d.Value.PositionRho * factor);
				case MapValueType.PositionPhi: return PositionData.Select(d => d == null ? null : (double?)d.Value.PositionPhi * factor);


				case MapValueType.DeltaX: return PositionData.Select(d => d == null ? null : (double?)d.Value.DeltaX * factor);
				case MapValueType.DeltaY: return PositionData.Select(d => d == null ? null : (double?)d.Value.DeltaY * factor);
				case MapValueType.DeltaZ: return PositionData.Select(d => d == null ? null : (double?)d.Value.DeltaZ * factor);
				case MapValueType.DeltaXY: return PositionData.Select(d => d == null ? null : (double?)d.Value.DeltaXY * factor);
				case MapValueType.DeltaXYZ: return PositionData.Select(d => d == null ? null : (double?)d.Value.DeltaXYZ * factor);

				case MapValueType.DeltaRho: return PositionData.Select(d => d == null ? null : (double?)d.Value.DeltaRho * factor);
				case MapValueType.DeltaPhi: return PositionData.Select(d => d == null ? null : (double?)d.Value.DeltaPhi * factor);
				// Delta length is 0-1 but kept with *factor for easier computation afterwards
				case MapValueType.DeltaLength: return PositionData.Select(d => d?.DeltaLength * factor);


				// GetPrincipals is called for each point on every enumeration of the sequence.
				case MapValueType.E1Percent: return ComputedTensors.Select(d => d is null ? null : (double?)d.Value.GetPrincipals().E1Value * factor);
				case MapValueType.E2Percent: return ComputedTensors.Select(d => d is null ? null : (double?)d.Value.GetPrincipals().E2Value * factor);
				case MapValueType.ExPercent: return ComputedTensors.Select(d => d is null ? null : (double?)d.Value.Exx * factor);
				case MapValueType.EyPercent: return ComputedTensors.Select(d => d is null ? null : (double?)d.Value.Eyy * factor);
				case MapValueType.ExyPercent: return ComputedTensors.Select(d => d is null ? null : (double?)d.Value.Exy * factor);


				default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}

		/// <summary>
		/// Only E1VecPercent and E2VecPercent are scaled, and they always use PercentFactor. The
		/// other vectors are returned as stored.
		/// </summary>
		public IEnumerable<Vector3D?> GetMapVectors(MapVectorType type)
		{
			switch (type)
			{
				case MapVectorType.RefPosChange: return PositionData.Select(d => d == null ? null : (Vector3D?)d.Value.Vector3D);
				case MapVectorType.DefPosChange: return PositionData.Select(d => d == null ? null : (Vector3D?)d.Value.ToInvertedVector3D());
				case MapVectorType.E1UnitDirection: return ComputedTensors.Select(d => d is null ? null : (Vector3D?)d.Value.GetPrincipals().E1UnitVector);
				case MapVectorType.E2UnitDirection: return ComputedTensors.Select(d => d is null ? null : (Vector3D?)d.Value.GetPrincipals().E2UnitVector);
				
				case MapVectorType.E1VecPercent: return ComputedTensors.Select(d => 
				{
					// The direction and magnitude both come from principals, so they are null
					// together. For example, E1Value 0.02 with unit vector (1,0,0) gives (2,0,0).
					var principals = d is null ? null : (EigenResult3D?)d.Value.GetPrincipals();
					var dir = principals is null ? (Vector3D?)null : principals.Value.E1UnitVector;
					var mag = principals is null ? (double?)null : principals.Value.E1Value;

					return dir is null | mag is null ? (Vector3D?)null :  dir.Value * mag.Value * PercentFactor;
				});
				case MapVectorType.E2VecPercent: return ComputedTensors.Select(d => 
				{
					var principals = d is null ? null : (EigenResult3D?)d.Value.GetPrincipals();
					var dir = principals is null ? (Vector3D?)null : principals.Value.E2UnitVector;
					var mag = principals is null ? (double?)null : principals.Value.E2Value;
					
					return dir is null | mag is null ? (Vector3D?)null :  dir.Value * mag.Value * PercentFactor;
				});
				default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}

		/// <summary>
		/// Strain vectors are returned only when the current map shows E1 or E2. Every other case
		/// gives an all-null array with one slot per reference point, so callers always get one
		/// entry per point.
		/// </summary>
		public IEnumerable<Vector3D?> GetDisplayVectors(DisplayedVectorType type)
		{
			return type switch
			{
				DisplayedVectorType.Displacement => GetMapVectors(MapVectorType.RefPosChange),
				DisplayedVectorType.Strain => MapValueType switch
				{
					MapValueType.E1Percent => GetMapVectors(MapVectorType.E1VecPercent),
					MapValueType.E2Percent => GetMapVectors(MapVectorType.E2VecPercent),
					_ => new Vector3D?[ReferencePoints.Count]
				},
				_ => new Vector3D?[ReferencePoints.Count],
			};
		}

		/// <summary>
		/// StrainTensorPercent is the only supported type. Any other type throws.
		/// </summary>
		public IEnumerable<SimpleTensor2D?> GetMapTensors(MapTensorType type)
		{
			return type switch
			{
				MapTensorType.StrainTensorPercent => ComputedTensors.Select(SimpleTensor2D.CreatePercentNullableFrom),
				_ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
			};
		}

		/// <summary>
		/// LINQ Min, Max and Average over double? skip nulls and return null when no value is
		/// present. For example, {1, null, 3} averages to 2, not 4/3.
		/// </summary>
		internal static double? AggregateValues(AggregationStyle style, IEnumerable<double?> values)
		{
			switch (style)
			{
				case AggregationStyle.Min: return values.Min();
				case AggregationStyle.Avg: return values.Average();
				case AggregationStyle.Max: return values.Max();
				default: throw new ArgumentOutOfRangeException(nameof(style), style, null);
			}
		}

		/// <summary>
		/// MaxDeltaLength exists only as a Max aggregation. Any type without a case here, such as
		/// the position types, throws ArgumentOutOfRangeException.
		/// </summary>
		internal static MapValueType GetComputedValueType(ComputedValueType computedType, out AggregationStyle aggregationStyle)
		{
			switch (computedType)
			{
				case ComputedValueType.AreaMinDeltaX: aggregationStyle = AggregationStyle.Min; return MapValueType.DeltaX;
				case ComputedValueType.AreaAvgDeltaX: aggregationStyle = AggregationStyle.Avg; return MapValueType.DeltaX;
				case ComputedValueType.AreaMaxDeltaX: aggregationStyle = AggregationStyle.Max; return MapValueType.DeltaX;

				case ComputedValueType.AreaMinDeltaY: aggregationStyle = AggregationStyle.Min; return MapValueType.DeltaY;
				case ComputedValueType.AreaAvgDeltaY: aggregationStyle = AggregationStyle.Avg; return MapValueType.DeltaY;
				case ComputedValueType.AreaMaxDeltaY: aggregationStyle = AggregationStyle.Max; return MapValueType.DeltaY;

				case ComputedValueType.AreaMinDeltaZ: aggregationStyle = AggregationStyle.Min; return MapValueType.DeltaZ;
				case ComputedValueType.AreaAvgDeltaZ: aggregationStyle = AggregationStyle.Avg; return MapValueType.DeltaZ;
				case ComputedValueType.AreaMaxDeltaZ: aggregationStyle = AggregationStyle.Max; return MapValueType.DeltaZ;

				case ComputedValueType.AreaMinDeltaXY: aggregationStyle = AggregationStyle.Min; return MapValueType.DeltaXY;
				case ComputedValueType.AreaAvgDeltaXY: aggregationStyle = AggregationStyle.Avg; return MapValueType.DeltaXY;
				case ComputedValueType.AreaMaxDeltaXY: aggregationStyle = AggregationStyle.Max; return MapValueType.DeltaXY;

				case ComputedValueType.AreaMinDeltaXYZ: aggregationStyle = AggregationStyle.Min; return MapValueType.DeltaXYZ;
				case ComputedValueType.AreaAvgDeltaXYZ: aggregationStyle = AggregationStyle.Avg; return MapValueType.DeltaXYZ;
				case ComputedValueType.AreaMaxDeltaXYZ: aggregationStyle = AggregationStyle.Max; return MapValueType.DeltaXYZ;

				case ComputedValueType.AreaMinDeltaRho: aggregationStyle = AggregationStyle.Min; return MapValueType.DeltaRho;
				case ComputedValueType.AreaAvgDeltaRho: aggregationStyle = AggregationStyle.Avg; return MapValueType.DeltaRho;
				case ComputedValueType.AreaMaxDeltaRho: aggregationStyle = AggregationStyle.Max; return MapValueType.DeltaRho;

				case ComputedValueType.AreaMinDeltaPhi: aggregationStyle = AggregationStyle.Min; return MapValueType.DeltaPhi;
				case ComputedValueType.AreaAvgDeltaPhi: aggregationStyle = AggregationStyle.Avg; return MapValueType.DeltaPhi;
				case ComputedValueType.AreaMaxDeltaPhi: aggregationStyle = AggregationStyle.Max; return MapValueType.DeltaPhi;

				case ComputedValueType.MaxDeltaLength: aggregationStyle = AggregationStyle.Max; return MapValueType.DeltaLength;


				case ComputedValueType.AreaMinE1Percent: aggregationStyle = AggregationStyle.Min; return MapValueType.E1Percent;
				case ComputedValueType.AreaAvgE1Percent: aggregationStyle = AggregationStyle.Avg; return MapValueType.E1Percent;
				case ComputedValueType.AreaMaxE1Percent: aggregationStyle = AggregationStyle.Max; return MapValueType.E1Percent;

				case ComputedValueType.AreaMinE2Percent: aggregationStyle = AggregationStyle.Min; return MapValueType.E2Percent;
				case ComputedValueType.AreaAvgE2Percent: aggregationStyle = AggregationStyle.Avg; return MapValueType.E2Percent;
				case ComputedValueType.AreaMaxE2Percent: aggregationStyle = AggregationStyle.Max; return MapValueType.E2Percent;

				case ComputedValueType.AreaMinExPercent: aggregationStyle = AggregationStyle.Min; return MapValueType.ExPercent;
				case ComputedValueType.AreaAvgExPercent: aggregationStyle = AggregationStyle.Avg; return MapValueType.ExPercent;
				case ComputedValueType.AreaMaxExPercent: aggregationStyle = AggregationStyle.Max; return MapValueType.ExPercent;

				case ComputedValueType.AreaMinEyPercent: aggregationStyle = AggregationStyle.Min; return MapValueType.EyPercent;
				case ComputedValueType.AreaAvgEyPercent: aggregationStyle = AggregationStyle.Avg; return MapValueType.EyPercent;
				case ComputedValueType.AreaMaxEyPercent: aggregationStyle = AggregationStyle.Max; return MapValueType.EyPercent;

				case ComputedValueType.AreaMinExyPercent: aggregationStyle = AggregationStyle.Min; return MapValueType.ExyPercent;
				case ComputedValueType.AreaAvgExyPercent: aggregationStyle = AggregationStyle.Avg; return MapValueType.ExyPercent;
				case ComputedValueType.AreaMaxExyPercent: aggregationStyle = AggregationStyle.Max; return MapValueType.ExyPercent;

				default: throw new ArgumentOutOfRangeException(nameof(computedType), computedType, $"Computed value type {computedType} not supported for {nameof(TrackedDicAreaProbe)}.");
			}
		}
	}
}
