/*
 * Keeps a segmented 3D line probe in step with reference and tracked rod-line data. The
 * constructor and the reference UpdateFrom both store the L0 segment count, apply the value-scale
 * settings and rebuild the inner segments from a layout computed by the injected layout service.
 * The tracked UpdateFrom keeps that layout and passes tracked points, three presentation ranges,
 * segment values and an L0 index window to the base class. The stored L0 segment count links the
 * two paths: a reference update sets it, and a tracked update reads it to find where the L0 window
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using HelixHelper.ViewModels;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using Utils.Common.Extensions;
using WpfCanvas.Overlays.Markers.ViewModels.Extensions;
using WpfCanvas.ProbeServices;
using DefaultServices = WpfCanvas.ProbeServices.DefaultServices;
using Vector3D = System.Windows.Media.Media3D.Vector3D;



namespace MideNia.Common.Graph3D.ViewModels.Probes;

public class RodLineProbeVisual3dVm :
	SegmentedLineVisual3DVmBase,
	IReferenceProbeVisual3dVm<ReferenceRodLineProbeDto>,
	ITrackedProbeVisual3dVm<TrackedRodLineProbeDto>
{
	private readonly IRodLineLayoutService _layoutService;
	/// <summary>
	/// Set from each reference DTO and read by the tracked update to compute the end of the L0
	/// point window.
	/// </summary>
	private int _l0SegmentCount;

	public RodLineProbeVisual3dVm(
		ReferenceRodLineProbeDto referenceDto,
		IReadOnlyList<Color> colorScale,
		IDisplayCoordinatesMapper coordinatesMapper,
		IRodLineLayoutService layoutService
	) : base(coordinatesMapper, referenceDto.Id, referenceDto.DisplayName, 0,
		Colors.DeepSkyBlue)
	{
		if (colorScale == null) throw new ArgumentNullException(nameof(colorScale));

		_layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));

		// Must be assigned before ReinitializeInnerSegments, because the layout's total point
		// count is computed from it.
		_l0SegmentCount = referenceDto.L0SegmentCount;

		ExtremeLineColorConfig colorConfig = new();
		SetSegmentColors(colorConfig.OriginalL0SegmentColor,
			colorConfig.OtherL0SegmentsColor);
		SetColorScale(colorScale);

		// Must run before the segments are rebuilt, so the base class already holds the scale
		// settings when the segments are recreated.
		SetSegmentValueDistributionParameters(referenceDto);

		ReinitializeInnerSegments(referenceDto);
	}

	/// <summary>
	/// Converts the DTO scale type to ScaleRangeType and passes it to the base class with the
	/// custom min/max and the strain-distribution flag.
	/// </summary>
	public void SetSegmentValueDistributionParameters(ReferenceRodLineProbeDto referenceDto)
	{
		SetSegmentValueParameters(
			referenceDto.ScaleType.ConvertTo<ScaleRangeType>(),
			referenceDto.CustomMinMapValue,
			referenceDto.CustomMaxMapValue,
			referenceDto.ShowStrainDistribution);
	}

	public void UpdateFrom(ReferenceRodLineProbeDto referenceDto)
	{
		if (referenceDto == null) throw new ArgumentNullException(nameof(referenceDto));
		// A DTO for a different probe is rejected, so one probe's view model never takes another
		// probe's geometry.
		if (referenceDto.Id != Id)
		{
			throw new InvalidOperationException($"Cannot update probe '{Id}' with data " +
			                                    $"from '{referenceDto.Id}'.");
		}

		UpdateName(referenceDto.DisplayName);
		UpdatePositions(referenceDto.DirectionLine);

		// Updated before the rebuild below, which reads it, and kept for later tracked updates.
		_l0SegmentCount = referenceDto.L0SegmentCount;

		SetSegmentValueDistributionParameters(referenceDto);

		ReinitializeInnerSegments(referenceDto);
	}

	public void UpdateFrom(TrackedRodLineProbeDto trackedDto,
		int scaleFactor,
		MethodVectorOptionsDto vectorOptionsDto)
	{
		if (trackedDto == null) throw new ArgumentNullException(nameof(trackedDto));
		if (trackedDto.Id != Id)
		{
			throw new InvalidOperationException($"Cannot update probe '{Id}' with data " +
			                                    $"from '{trackedDto.Id}'.");
		}

		// Passes no line, so the tracked geometry reaches the base class only through
		// UpdateInnerSegments below.
		UpdatePositions(line: null);

		var trackedPoints = trackedDto.TrackedPoints;
		var unifiedPresentationRange = trackedDto.UnifiedRange;
		var globalPresentationRange = trackedDto.GlobalRange;
		var localPresentationRange = trackedDto.LocalRange;
		var maxL0PointStartIndex = trackedDto.MaxL0PointStartIndex;
		// The end index is the start index plus the stored L0 segment count. For example, a start
		// of 3 with 4 L0 segments gives an end of 7.
		var maxL0PointEndIndex = trackedDto.MaxL0PointStartIndex + _l0SegmentCount;

		UpdateInnerSegments(trackedPoints, unifiedPresentationRange, globalPresentationRange,
			localPresentationRange, maxL0PointStartIndex, maxL0PointEndIndex,
			trackedDto.SegmentValues);
	}

	/// <summary>
	/// Builds the layout in two steps: a total point count from L0, the L0 segment count and the
	/// direction line's length, then that many end-group points along the direction line, spaced by
	/// PointsDistance.
	/// </summary>
	private void ReinitializeInnerSegments(ReferenceRodLineProbeDto referenceDto)
	{
		// If either length is too short, the segments are reset to zero and no layout is built.
		if (!DefaultServices.GeometricConstraints.IsLengthSufficient(referenceDto.L0) ||
		    !DefaultServices.GeometricConstraints.IsLengthSufficient(referenceDto.DirectionLine))
		{
			ReinitializeInnerSegments(0);
			return;
		}

		// The count depends on _l0SegmentCount, which the callers have already updated.
		var totalPointCount =
			_layoutService.GetTotalPointCount(referenceDto.L0, _l0SegmentCount,
				referenceDto.DirectionLine.Length);

		var divisionPoints =
			_layoutService.GetEndGroupPoints(referenceDto.DirectionLine, totalPointCount,
				referenceDto.PointsDistance);

		// Replaces every inner segment with segments between the computed division points.
		ReinitializeInnerSegments(divisionPoints);
	}
}
