/*
 * Maps between three ways of numbering cameras and serves each camera's area of interest (AoI).
 * The "mapper" index is a camera's position in the full id list. The display index is its position
 * within the optical-only or the thermal-only list. Both public constructors first run the private
 * one, which checks the id and flag lists, splits the ids into optical and thermal lists in input
 * order and builds an id-to-position dictionary. Each public constructor then supplies AoIs
 * aligned with the full list, taken either from the open camera manager or directly. GetImageAoIs
 * and GetMapperCameraIndex both resolve ids through GetCameraIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Domain.Cameras;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Calibration;

namespace Privenex.Application.Cameras.Services;

internal class OpticalCameraAccessor : IOpticalCameraAccessor
{
    /// <summary>
    /// Ids in input order; an index into this array is the mapper index that GetDisplayCameraIndex
    /// converts.
    /// </summary>
    private readonly string[] _allCameraIds;
    /// <summary>
    /// Ids whose non-trackable flag is false, in input order; a position here is an optical display
    /// index.
    /// </summary>
    private readonly string[] _opticalCameraIds;
    private readonly string[] _thermalCameraIds;

    /// <summary>
    /// One AoI per camera, aligned by position with _allCameraIds.
    /// </summary>
    private readonly IReadOnlyList<Rectangle2I> _aoIs;

    /// <summary>
    /// Maps an id to its position in _allCameraIds.
    /// </summary>
    private readonly IReadOnlyDictionary<string, int> _cameraIdToIndexDictionary;
    
    /// <summary>
    /// Use when the application is fully initialized. A camera is queried from the app only to get the AoIs.
    /// </summary>
    public OpticalCameraAccessor(IReadOnlyList<string> cameraIds, IReadOnlyList<bool> nonTrackableFlags, 
        ICameraGroupManager cameraManager)
        : this(cameraIds, nonTrackableFlags)
    {
        if (cameraManager == null)
        {
            throw new ArgumentNullException(nameof(cameraManager));
        }

        foreach (var cameraId in cameraIds)
        {
            // Every requested id must be open; otherwise IndexOf below would return -1 and the AoI
            // lookup would fail with a less clear error.
            if (cameraManager.Cameras.All(c => c.Id != cameraId))
                throw new ArgumentException("Requested camera " + cameraId + " is not open.");
        }

        var openCameraIds = cameraManager.Cameras.Select(c => c.Id).ToList();
        var managerAoIs = cameraManager.GetAoIs().ToArray();
        // Reorders AoIs from the manager's camera order into cameraIds order, taking GetAoIs
        // positions to match Cameras. Example: manager cameras [B, A] with AoIs [b, a] and
        // cameraIds [A, B] give [a, b].
        _aoIs = cameraIds.Select(id => managerAoIs[openCameraIds.IndexOf(id)]).ToArray();
    }
    
    /// <summary>
    /// Use when not a camera app is open, but a method is loaded containing the required data.
    /// </summary>
    public OpticalCameraAccessor(IReadOnlyList<string> cameraIds, IReadOnlyList<bool> nonTrackableFlags, 
        IReadOnlyList<Rectangle2I> aoIs)
        : this(cameraIds, nonTrackableFlags)
    {
        _aoIs = aoIs ?? throw new ArgumentNullException(nameof(aoIs));
        // AoIs are indexed by mapper index, so there must be exactly one per camera.
        if (_aoIs.Count != cameraIds.Count)
        {
            throw new InvalidOperationException("Camera count mismatch");
        }
    }

    /// <param name="cameraIds">All camera ids.</param>
    /// <param name="nonTrackableFlags">Flags indicating whether a camera is non-trackable, i.e., a thermal camera.</param>
    private OpticalCameraAccessor(IReadOnlyList<string> cameraIds, IReadOnlyList<bool> nonTrackableFlags)
    {
        if (cameraIds == null)
        {
            throw new ArgumentNullException(nameof(cameraIds));
        }

        if (nonTrackableFlags == null)
        {
            throw new ArgumentNullException(nameof(nonTrackableFlags));
        }

        if (cameraIds.Count == 0)
        {
            throw new ArgumentException("At least one camera is required.");
        }
        if (cameraIds.Count != nonTrackableFlags.Count)
        {
            throw new ArgumentException("The lengths of the input collections must match.");
        }

        var dict = new Dictionary<string, int>();
        for (var i = 0; i < cameraIds.Count; i++)
        {
            // A duplicate id keeps its last position because the assignment overwrites.
            dict[cameraIds[i]] = i;
        }

        _allCameraIds = cameraIds.ToArray();
        // This Where overload passes the element's position as its second argument, here named id,
        // so the flag at the same position decides the split.
        _opticalCameraIds = cameraIds.Where((item, id) => !nonTrackableFlags[id]).ToArray();
        _thermalCameraIds = cameraIds.Where((item, id) => nonTrackableFlags[id]).ToArray();

        _cameraIdToIndexDictionary = dict;
    }

    public int OpticalCameraCount => _opticalCameraIds.Length;
    public int ThermalCameraCount => _thermalCameraIds.Length;

    /// <summary>
    /// Returns a new list on each call, so callers cannot change the internal arrays.
    /// </summary>
    public List<string> GetCameraIds(bool opticalNotThermal)
    {
        return opticalNotThermal ? _opticalCameraIds.ToList() : _thermalCameraIds.ToList();
    }

    public List<int> GetCameraIndices(IReadOnlyList<string> cameraIds)
    {
        if (cameraIds == null)
        {
            throw new ArgumentNullException(nameof(cameraIds));
        }

        // An unknown id makes GetCameraIndex throw, so the whole call fails rather than skipping
        // it.
        return cameraIds.Select(GetCameraIndex).ToList();
    }

    public List<Rectangle2I> GetImageAoIs(bool opticalNotThermal)
    {
        var ids = GetCameraIds(opticalNotThermal);
        // Example: ids [A, T, B] with flags [false, true, false] give optical [A, B], indices [0,
        // 2], and AoIs [aoi0, aoi2].
        return GetCameraIndices(ids).Select(i => _aoIs[i]).ToList();
    }

    /// <summary>
    /// Convert file mapper camera index to patters camera index.
    /// </summary>
    public int GetDisplayCameraIndex(int mapperCameraIndex)
    {
        var cameraId = _allCameraIds[mapperCameraIndex];
        // The result is a position within whichever list holds the camera. The caller cannot tell
        // which list from the number. With [A, T, B], mapper 1 (T) gives 0 and mapper 2 (B) gives
        // 1.
        for (var i = 0; i < _opticalCameraIds.Length; i++)
        {
            if (_opticalCameraIds[i] == cameraId)
            {
                return i;
            }
        }

        for (var i = 0; i < _thermalCameraIds.Length; i++)
        {
            if (_thermalCameraIds[i] == cameraId)
            {
                return i;
            }
        }

        // Each id lands in exactly one of the two lists, so a valid mapper index always returns
        // before this line.
        throw new InvalidOperationException($"Logic error - camera not found.");
    }

    /// <summary>
    /// Convert pattern camera index to file mapper camera index.
    /// </summary>
    public int GetMapperCameraIndex(int displayCameraIndex, bool opticalNotThermal)
    {
        // Display indexes overlap between the two lists, so the flag picks the list. With [A, T,
        // B], (1, true) gives B and so 2, and (0, false) gives T and so 1.
        var cameraIds = opticalNotThermal ? _opticalCameraIds : _thermalCameraIds;
        var cameraId = cameraIds[displayCameraIndex];
        return GetCameraIndex(cameraId);
    }

    internal int GetCameraIndex(string cameraId)
    {
        if (cameraId == null)
        {
            throw new ArgumentNullException(nameof(cameraId));
        }

        if(!_cameraIdToIndexDictionary.TryGetValue(cameraId, out var idx))
        {
            throw new ArgumentException("Camera of the specified ID not found.");
        }

        return idx;
    }
}
