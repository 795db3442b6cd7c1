/*
 * Holds one nullable value per segment and derives three ranges from them: a local range over the
 * current values, a global range combined across every recompute, and a unified range per value
 * type kept in a shared provider. Subclasses fill ValuesInternal and then call RecomputeRanges.
 * GetValueRange returns the chosen range passed through a scale modifier, or an empty range when
 * none is known yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;

namespace Privenex.Domain.Probes.Services
{
	internal abstract class RangedValueDataBase
	{
		private readonly UnifiedMinMaxValueProvider _unifiedMinMaxValueProvider;
		private readonly ColoredSegmentValueType _valueType;

		private readonly MapScaleModifier _globalMapScaleModifier = new MapScaleModifier();

		/// <summary>
		/// The local range uses its own modifier with a minimum range size of 0.01; the global and
		/// unified ranges share the other modifier.
		/// </summary>
		private readonly MapScaleModifier _localMapScaleModifier = new MapScaleModifier
		{
			MinRangeSize = 0.01
		};

		/// <summary>
		/// Because this is a reference type, CloneFields makes the clone share the same holder, so
		/// later global updates on either object are seen by both.
		/// </summary>
		private GlobalMinMaxWrapper _globalMinMax = new GlobalMinMaxWrapper();

		private Range2D? _localMinMax;

		protected RangedValueDataBase(
			UnifiedMinMaxValueProvider unifiedMinMaxValueProvider,
			ColoredSegmentValueType valueType,
			int segmentCount)
		{
			_unifiedMinMaxValueProvider = unifiedMinMaxValueProvider;
			_valueType = valueType;
			ValuesInternal = new double?[segmentCount];
		}

		public IReadOnlyList<double?> Values => ValuesInternal;
		protected double?[] ValuesInternal { get; }

		protected void RecomputeRanges()
		{
			// The local range becomes null when MinMax produces no result.
			_localMinMax = ValuesInternal.MinMax() is { } e ? new Range2D(e.min, e.max) : null;

			// The global range starts from the first local range, then is combined with each later
			// non-null local range; a null local range leaves it unchanged.
			if (_globalMinMax.Range == null)
			{
				_globalMinMax.Range = _localMinMax;
			}
			else
			{
				if (_localMinMax != null)
				{
					_globalMinMax.Range = Range2D.GetExtended(_globalMinMax.Range.Value, _localMinMax.Value);
				}
			}

			// The provider receives the local range even when it is null.
			_unifiedMinMaxValueProvider.ExtendValue(_valueType, _localMinMax);
		}

		public Range2D GetValueRange(MapScaleRangeType scaleType)
		{
			switch (scaleType)
			{
				case MapScaleRangeType.Unified:
					return _unifiedMinMaxValueProvider.GetValueOrDefault(_valueType) == null
						? Range2D.Empty
						: _globalMapScaleModifier.Adjust(_unifiedMinMaxValueProvider.GetValueOrDefault(_valueType).Value);
				case MapScaleRangeType.Global:
					return _globalMinMax.Range == null ? Range2D.Empty : _globalMapScaleModifier.Adjust(_globalMinMax.Range.Value);
				case MapScaleRangeType.Local:
					return _localMinMax == null ? Range2D.Empty : _localMapScaleModifier.Adjust(_localMinMax.Value);
				case MapScaleRangeType.Custom:
				default:
					// Custom and any unlisted scale type throw.
					throw new NotSupportedException();
			}
		}

		public virtual void CloneFields(RangedValueDataBase clone)
		{
			// Copies this object's full value length into the clone's array, so the clone needs at
			// least as many segments.
			Array.Copy(ValuesInternal, clone.ValuesInternal, ValuesInternal.Length);
			clone._localMinMax = _localMinMax;
			clone._globalMinMax = _globalMinMax;
		}

		private class GlobalMinMaxWrapper
		{
			public Range2D? Range { get; set; }
		}
	}
}
