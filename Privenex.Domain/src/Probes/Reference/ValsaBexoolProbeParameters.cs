/*
 * Carries a replacement control-point list for a ValsaBexool probe update, together with the base
 * update flag and mapper. A null list is rejected at construction, while validation accepts a list
 * of any length.
 */
using System;
using System.Collections.Generic;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;

namespace Privenex.Domain.Probes.Reference
{
	public class ValsaBexoolProbeParameters : ProbeParameters
	{
		public ValsaBexoolProbeParameters(IReadOnlyList<Point3D> controlPoints, bool updateOnlyPositionKeepL0, IDisplayCoordinatesMapper mapper)
			: base(updateOnlyPositionKeepL0, mapper)
		{
			ControlPoints = controlPoints ?? throw new ArgumentNullException(nameof(controlPoints));
		}

		public IReadOnlyList<Point3D> ControlPoints { get; }

		public override bool IsValid()
		{
			return true; // We don't care about the number of control points here.
		}
	}
}
