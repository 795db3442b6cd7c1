/*
 * Drives a 3D transversal line probe made of a main line and a set of width lines. The constructor
 * sizes the base class for the reference width-line count. The reference UpdateFrom updates the
 * width lines in place when their count is unchanged and rebuilds them and the vector slots when
 * it changes. The tracked UpdateFrom scales the main and width lines relative to the reference
 * lines, then merges the points of the tracked and reference lines the same way to compute the
 * displacement vectors.
 */
using System.Linq;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using HelixHelper.Tools;
using HelixHelper.ViewModels;
using GalriNor.Types.Calibration;

namespace MideNia.Common.Graph3D.ViewModels.Probes;

public class TransLineProbeVisual3dVm :
	TransversalLineVisual3dVmBase,
	IReferenceProbeVisual3dVm<ReferenceTransLineProbeDto>,
	ITrackedProbeVisual3dVm<TrackedTransLineProbeDto>
{
	public TransLineProbeVisual3dVm(ReferenceTransLineProbeDto referenceDto,
		IDisplayCoordinatesMapper coordinatesMapper) : base(coordinatesMapper,
		referenceDto.Id, referenceDto.DisplayName,
		referenceDto.WidthLines.Count, vectorsEnabled: true)
	{
	}

	public void UpdateFrom(ReferenceTransLineProbeDto referenceDto)
	{
		if (referenceDto == null) throw new System.ArgumentNullException(nameof(referenceDto));
		if (referenceDto.Id != Id)
		{
			throw new System.InvalidOperationException($"Cannot update probe '{Id}' with data " +
			                                           $"from '{referenceDto.Id}'.");
		}

		UpdateName(referenceDto.DisplayName);
		UpdatePositions(referenceDto.Line);

		// When the count is unchanged, the lines are moved in place and the stale vectors cleared.
		// Otherwise the lines are rebuilt and the vector slots resized.
		if (WidthLines.Length == referenceDto.WidthLines.Count)
		{
			UpdateWidthLines(referenceDto.WidthLines);
			ClearVectors();
		}
		else
		{
			ReinitializeWidthLines(referenceDto.WidthLines);
			// For example, 3 width lines give 3 * 2 + 2 = 8 vector slots.
			ReinitializeVectors(WidthLines.Length * 2 + 2);
		}
	}

	public void UpdateFrom(TrackedTransLineProbeDto trackedDto,
		int scaleFactor,
		MethodVectorOptionsDto vectorOptionsDto)
	{
		if (trackedDto == null) throw new System.ArgumentNullException(nameof(trackedDto));
		if (trackedDto.Id != Id)
		{
			throw new System.InvalidOperationException($"Cannot update probe '{Id}' with data " +
			                                           $"from '{trackedDto.Id}'.");
		}

		var scaledLine =
			ScaleHelper.GetScaledLine(trackedDto.ReferenceLine, trackedDto.TrackedLine,
				scaleFactor);

		UpdatePositions(scaledLine);

		var scaledWidthLines =
			ScaleHelper.GetScaledLines(trackedDto.ReferenceWidthLines,
				trackedDto.TrackedWidthLines, scaleFactor);

		// Width lines are scaled pairwise against their reference lines, then applied.
		UpdateWidthLines(scaledWidthLines);

		var updatedScaledLineAndPointsMerged =
			GetLengthAndWidthLinePointsMerged(scaledLine, scaledWidthLines);

		// The reference points are merged in the same way as the scaled ones, so the two lists
		// line up point by point.
		var referenceLineAndPoints =
			GetLengthAndWidthLinePointsMerged(trackedDto.ReferenceLine,
				trackedDto.ReferenceWidthLines);

		// Displacement vectors are computed only for the Displacement vector type; otherwise null
		// is passed to UpdateVectors.
		var displacementVectors = vectorOptionsDto.DisplayedVectorType == DisplayedVectorTypeDto.Displacement
			? updatedScaledLineAndPointsMerged.GetDisplacementVectors(referenceLineAndPoints)
			: null;

		this.UpdateVectors(vectorOptionsDto, updatedScaledLineAndPointsMerged, displacementVectors);
	}
}
