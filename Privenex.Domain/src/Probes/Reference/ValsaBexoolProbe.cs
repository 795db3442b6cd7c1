/*
 * A 2D probe defined by an even number of control points that offers deflection and sway value
 * types, none of which can be averaged. The constructor validates the count. Update, reset and
 * transform then replace the point array or rewrite it in place. Width, length, gamma angle, the
 * optimize flag and the primary point index are serialized alongside the points but are not read
 * by the methods here. The probe reports no major direction line, no backward computation and no
 * derivatives, and it refuses to snap to a 3D surface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Methods.ValueConverters;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Grid;
using LogManager = Utils.Logger.LogManager;

namespace Privenex.Domain.Probes.Reference
{
	[DataContract(Namespace = "")]
	public class ValsaBexoolProbe : Probe
	{
		private static readonly Utils.Logger.ILogger Log = LogManager.GetLogger(typeof(ValsaBexoolProbe));

		/// <summary>
		/// ControlPoints exposes this same array, so changes made by update, reset or transform are
		/// visible to every reader of that property.
		/// </summary>
		[DataMember(Name = "PolygonVertices3D", Order = 10, IsRequired = true)]
		private Point3D[] _controlPoints;

		public static readonly IReadOnlyCollection<ComputedValueType> ValsaBexoolValueTypes = new ComputedValueType[]
		{
			ComputedValueType.Deflection,
			ComputedValueType.MinDeflection,
			ComputedValueType.MinAbsDeflection,
			ComputedValueType.MaxDeflection,
			ComputedValueType.MaxAbsDeflection,
			ComputedValueType.AverageDeflection,
			ComputedValueType.Sway,
			ComputedValueType.MinSway,
			ComputedValueType.MinAbsSway,
			ComputedValueType.MaxSway,
			ComputedValueType.MaxAbsSway,
			ComputedValueType.AverageSway,
		};

		/// <summary>
		/// The base is constructed with false, so this probe is always 2D.
		/// </summary>
		public ValsaBexoolProbe(string id, string lengthUnitName, IReadOnlyCollection<Point3D> controlPoints)
			: base(id, false, lengthUnitName)
		{
			if (controlPoints == null)
			{
				throw new ArgumentNullException(nameof(controlPoints));
			}

			if (controlPoints.Count < 2)
			{
				throw new ArgumentException("At least 2 control points are needed.", nameof(controlPoints));
			}

			// For example, 4 points pass and 3 fail here; a single point has already failed the
			// previous check.
			if (controlPoints.Count % 2 == 1)
			{
				throw new ArgumentException("An even number of control points is needed.", nameof(controlPoints));
			}

			// ToArray makes a new array, so later changes to the caller's collection do not reach
			// the probe.
			_controlPoints = controlPoints.ToArray();
		}

		public override ProbeType Type => ProbeType.ValsaBexoolProbe;

		public override bool IsBackwardsComputationSupported => false;

		/// <summary>
		/// Each control point counts as one reference point.
		/// </summary>
		public override int ReferencePointCount => ControlPoints.Count;

		internal override bool DerivativesComputed => false;
		public override IReadOnlyCollection<ComputedValueType> SupportedValueTypes => ValsaBexoolValueTypes;

		public IReadOnlyList<Point3D> ControlPoints => _controlPoints;

		[DataMember(Name = "Width", Order = 20, IsRequired = true)]
		public double Width { get; set; }

		[DataMember(Name = "Length", Order = 21, IsRequired = true)]
		public double Length { get; set; }

		[DataMember(Name = "GammaAngleDeg", Order = 22, IsRequired = true)]
		public double GammaAngleDeg { get; set; }

		[DataMember(Name = "TryOptimize", Order = 23, IsRequired = true)]
		public bool TryOptimize { get; set; }
		
		[DataMember(Name = "PrimaryPointIndex", Order = 24, IsRequired = true)]
		public int PrimaryPointIndex { get; set; }

		public static bool CanValsaBexoolValueTypeBeAveraged(ComputedValueType c)
		{
			// Returns false for every value type, including each one in ValsaBexoolValueTypes.
			return false;
		}

		public override bool CheckLicenseOnLoaded(Sentinel.Licensing.ILicenseManager licenseManager)
		{
			var success = licenseManager.IsFeatureAvailable(Sentinel.Licensing.Feature.ValsaBexoolProbe);
			// A missing feature is only logged; the result is still returned for the caller to act
			// on.
			if (!success)
			{
				Log.Warn($"Bridge Tool probe [{Id}] cannot be used with current license.");
			}

			return success;
		}

		protected override bool TryUpdateProbeInternal(ProbeParameters parameters)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			if (!parameters.IsValid())
			{
				return false;
			}

			// The cast requires a ValsaBexoolProbeParameters instance; any other parameter type
			// throws here instead of returning false.
			var valsaBexoolParameters = (ValsaBexoolProbeParameters) parameters;
			_controlPoints = valsaBexoolParameters.ControlPoints.ToArray();

			// We don't care about the shape parameters here.
			return true;
		}

		protected override Line2D? GetMajorDirectionLine()
		{
			return null;
		}

		public override bool MapsOutsideOfImage(IPointPositionChecker checker)
		{
			return _controlPoints.Any(checker.MapsOutsideOfImage);
		}

		public override void ResetToRectangle(Rectangle2D worldRectangle, IValueConverter valueConverter)
		{
			// Halving the rectangle and taking its corners always gives four points, in the order
			// top-left, top-right, bottom-left, bottom-right.
			var shrinkedRect = worldRectangle.GetScaledBy(0.5);
			var points2d = new[] { shrinkedRect.TopLeft, shrinkedRect.TopRight, shrinkedRect.BottomLeft, shrinkedRect.BottomRight };
			_controlPoints = points2d.ToPoints3D();
		}

		public override void SnapToSurface(IDisplayCoordinatesMapper3D mapper)
		{
			throw new NotSupportedException("ValsaBexool is not supported in 3D.");
		}

		public override void TransformAllPoints(RigidTransform3D transform)
		{
			// Each point is mapped in place, so the array keeps its length and order.
			for (var i = 0; i < _controlPoints.Length; i++)
			{
				_controlPoints[i] = transform.Map(_controlPoints[i]);
			}
		}
	}
}
