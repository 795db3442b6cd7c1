/*
 * Turns a non-empty list of stereo pairs into fixed lookups between camera IDs, unique camera
 * indexes and pair indexes. The constructor builds per-pair arrays of first and second IDs, a
 * deduplicated ID array whose positions are the camera indexes, and a dictionary from ID to that
 * position. ID lookups go through the dictionary, pair lookups read the ID arrays and then use the
 * dictionary, and index-to-pair lookups scan every pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable PossibleNullReferenceException
namespace GalriNor.Types.Calibration.Stereo3D
{
	/// <inheritdoc cref="IStereoCameraIndexMapper"/>
	public class StereoCameraIndexMapper : IStereoCameraIndexMapper, IPrimaryCameraIndexMapper
	{
		/// <summary>
		/// The first and second ID arrays share one position per pair, so their length equals the
		/// pair count.
		/// </summary>
		private readonly string[] _firstCameraIds, _secondCameraIds, _uniqueCameraIds;
		private readonly IReadOnlyDictionary<string, int> _cameraIdToIndexDictionary;

		/// <summary>
		/// Initializes a new instance of the StereoCameraIndexMapper class with the specified camera pairs.
		/// Constructs internal mappings between camera IDs, indexes, and pair relationships.
		/// </summary>
		/// <param name="pairs">List of stereo camera pairs.</param>
		/// <exception cref="ArgumentNullException">Parameter is null.</exception>
		/// <exception cref="ArgumentException">At least one stereo camera pair not specified.</exception>
		public StereoCameraIndexMapper(IReadOnlyList<StereoCameraPair> pairs)
		{
			if (pairs == null)
				throw new ArgumentNullException(nameof(pairs));

			if (pairs.Count == 0)
				throw new ArgumentException("At least one stereo camera pair is required.");

			Pairs = pairs;
			_firstCameraIds = pairs.Select(o => o.CameraId0).ToArray();
			_secondCameraIds = pairs.Select(o => o.CameraId1).ToArray(); 
			// Indexes follow the order in which IDs first appear, walking each pair's first then
			// second camera: pairs (A,B),(B,C) give A=0, B=1, C=2.
			_uniqueCameraIds = pairs.SelectMany(p => p.GetCameraIds()).Distinct().ToArray();

			var dict = new Dictionary<string, int>();
			for (var i = 0; i < _uniqueCameraIds.Length; i++)
				dict[_uniqueCameraIds[i]] = i;
			_cameraIdToIndexDictionary = dict;
		}

		/// <inheritdoc cref="IStereoCameraIndexMapper.PairCount"/>
		public int PairCount => _firstCameraIds.Length;

		/// <inheritdoc cref="IStereoCameraIndexMapper.Pairs"/>
		public IReadOnlyList<StereoCameraPair> Pairs { get; }

		/// <inheritdoc cref="IStereoCameraIndexMapper.UniqueCameraIds"/>
		public IReadOnlyList<string> UniqueCameraIds => _uniqueCameraIds;

		/// <inheritdoc cref="IStereoCameraIndexMapper.GetCameraIndex(string)"/>
		public int GetCameraIndex(string cameraId)
		{
			if (cameraId == null)
				throw new ArgumentNullException(nameof(cameraId));

			if (!_cameraIdToIndexDictionary.TryGetValue(cameraId, out var index))
				throw new ArgumentException("Camera of the specified ID not found.");

			return index;
		}

		/// <inheritdoc cref="IStereoCameraIndexMapper.GetCameraIndex(int,bool)"/>
		public int GetCameraIndex(int stereoPairIndex, bool firstNotSecond)
		{
			if (stereoPairIndex < 0 || stereoPairIndex >= PairCount)
				throw new ArgumentOutOfRangeException(nameof(stereoPairIndex));

			// Converts the pair position to an ID and then to a unique index: with pairs
			// (A,B),(B,C), pair 1 with false yields C, which maps to 2.
			var cameraId = (firstNotSecond ? _firstCameraIds : _secondCameraIds)[stereoPairIndex];
			return GetCameraIndex(cameraId);
		}

		/// <inheritdoc cref="IStereoCameraIndexMapper.GetCameraIndices"/>
		public List<int> GetCameraIndices(IReadOnlyList<string> cameraIds)
		{
			if (cameraIds == null)
				throw new ArgumentNullException(nameof(cameraIds));

			// A null or unknown ID anywhere in the list throws, so no partial result is returned.
			return cameraIds.Select(GetCameraIndex).ToList();
		}

		/// <inheritdoc cref="IStereoCameraIndexMapper.GetPairIndex"/>
		public List<(int pairIndex, bool isPrimaryCamera)> GetPairIndex(int cameraIndex)
		{
			if (cameraIndex < 0 || cameraIndex >= _uniqueCameraIds.Length)
				throw new ArgumentOutOfRangeException(nameof(cameraIndex));

			// A camera can belong to several pairs, so every pair holding it is listed in pair
			// order: B above gives (0,false) and (1,true).
			var res = new List<(int pairIndex, bool isPrimaryCamera)>();
			var camId = UniqueCameraIds[cameraIndex];

			for (var i = 0; i < _firstCameraIds.Length; i++)
			{
				var isFirst = _firstCameraIds[i] == camId;
				var isSecond = _secondCameraIds[i] == camId;

				if (isFirst || isSecond)
					res.Add((i, isFirst));
			}

			return res;
		}

		/// <inheritdoc cref="IPrimaryCameraIndexMapper.GetCameraIds"/>
		public List<string> GetCameraIds(bool firstNotSecond) => firstNotSecond ? _firstCameraIds.ToList() : _secondCameraIds.ToList();
	}
}
