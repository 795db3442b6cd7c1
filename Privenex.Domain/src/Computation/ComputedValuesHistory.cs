/*
 * Stores timestamped rows of computed values, with one column per value id fixed at construction
 * and rows kept in insertion order. A row is accepted only when its dictionary covers exactly
 * those ids. Trimming drops the oldest rows first.
 */
using Privenex.Domain.Methods.Values;
using System.Collections.Generic;
using System.Linq;

namespace Privenex.Domain.Computation {
	public sealed class ComputedValuesHistory {

		public IReadOnlyList<double> TimeStampsSeconds { get => _timeStampsSeconds; }
		public IReadOnlyList<IReadOnlyList<ComputedValue>> Values { get => _values; }
		public int Count { get => _timeStampsSeconds.Count; }

		private readonly List<double> _timeStampsSeconds = new List<double>();
		private readonly List<ComputedValue[]> _values = new List<ComputedValue[]>();
		private readonly ProbeValueId[] _valueIds;
		private readonly Dictionary<ProbeValueId, int> _valueIndexes;

		internal ComputedValuesHistory( IEnumerable<ProbeValueId> valueIds ) {
			_valueIds = valueIds.ToArray();
			// Maps each id to its column position; duplicate ids make ToDictionary throw.
			_valueIndexes = _valueIds.Select( ( valueId, index ) => ( valueId, index ) ).ToDictionary(
				item => item.valueId,
				item => item.index
			);
		}
		private ComputedValuesHistory( ProbeValueId[] valueIds, Dictionary<ProbeValueId, int> valueIndexes ) {
			_valueIds = valueIds;
			_valueIndexes = valueIndexes;
		}

		/// <summary>
		/// Reuses the same id array and index map, so both histories share column positions.
		/// </summary>
		internal ComputedValuesHistory CreateEmpty() => new ComputedValuesHistory( _valueIds, _valueIndexes );

		public int GetValueIndex( ProbeValueId valueId ) => _valueIndexes[ valueId ];

		internal bool TryAdd( double timeStampSeconds, IReadOnlyDictionary<ProbeValueId, ComputedValue> values ) {
			// An equal count plus every id being found means the keys match the columns exactly.
			if ( values.Count != _valueIds.Length ) {
				return false;
			}

			var row = new ComputedValue[ _valueIds.Length ];
			for ( int i = 0; i < row.Length; i++ ) {
				if ( !values.TryGetValue( _valueIds[ i ], out row[ i ] ) ) {
					return false;
				}
			}
			// A rejected row returns before this, leaving both lists aligned.
			_timeStampsSeconds.Add( timeStampSeconds );
			_values.Add( row );
			return true;
		}
		internal void TrimToCount( int maxCount ) {
			// Count 10 with maxCount 7 removes the 3 oldest rows.
			int removeCount = Count - maxCount;
			if ( removeCount <= 0 ) {
				return;
			}

			_timeStampsSeconds.RemoveRange( 0, removeCount );
			_values.RemoveRange( 0, removeCount );
		}
	}
}
