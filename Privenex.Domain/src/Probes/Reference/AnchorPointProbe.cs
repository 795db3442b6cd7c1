/*
 * A point probe whose point serves as the anchor for motion removal. When it registers with an
 * options manager, it records that point's index, but only in partial-perspective or
 * world-perspective mode. In world-perspective mode it also installs perspective-correction
 * options built from its multiplier and evaluation method. Only one such probe may register with a
 * given manager.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Utilities;
using GalriNor.Calibration.Mono2D.PerspectiveEvaluator;
using GalriNor.Tracking.Options;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MessagePack;
using Sentinel.Licensing;
using Utils.Common;

namespace Privenex.Domain.Probes.Reference
{
	[DataContract(Namespace = "")]
	public class AnchorPointProbe : PointProbe
	{
		public AnchorPointProbe(string id, bool is3D, string lengthUnitName, Point3D referencePoint) : base(id, is3D, lengthUnitName, referencePoint)
		{
		}

		public override ProbeType Type => ProbeType.AnchorPointProbe;

		[DataMember(Name = "Multiplier", Order = 20, IsRequired = true)]
		public double Multiplier { get; set; }

		[DataMember(Name = "Mode", Order = 21, IsRequired = false)]
		public MotionRemovalMode Mode { get; set; }

		/// <summary>
		/// Translation mode yields false here, so a translation-mode anchor leaves the manager's
		/// point index null.
		/// </summary>
		private bool IsRemovalApplied => Mode == MotionRemovalMode.PartialPerspective || Mode == MotionRemovalMode.WorldPerspective;

		[DataMember(Name = "Method", Order = 22, IsRequired = false)]
		public PerspectiveEvaluator.EvaluationMethod Method { get; set; }

		public override IReadOnlyCollection<ComputedValueType> SupportedValueTypes => Array.Empty<ComputedValueType>();

		[OnDeserializing]
		public void OnDeserializing(StreamingContext context)
		{
			// These run before members are read, so a value present in the data overwrites them;
			// they only remain when the optional Mode or Method members are absent.
			Mode = MotionRemovalMode.Translation; // For old files use this.
			Method = PerspectiveEvaluator.EvaluationMethod.Fast; // Used fast method for old files.
		}

		internal override void AddOptionsGroupsToManager(OptionsGroupManager optionsGroupManager, GlobalComputationOptions globalComputationOptions, IHasMajorImageDirection imageDirection)
		{
			// A non-null index means another anchor probe already registered with this manager,
			// and throwing keeps a single motion-removal point.
			if (optionsGroupManager.PointIndexForTrackedPositionsPx != null)
			{
				throw new InvalidOperationException("Motion removal point index already set. Only one AnchorProbe can be active at a time.");
			}

			// The count is taken before the base call adds this probe's point and becomes the
			// stored index; for example, with 3 points registered earlier, the index set below is
			// 3.
			var usedPointsCount = optionsGroupManager.GetTotalPointCount();
			base.AddOptionsGroupsToManager(optionsGroupManager, globalComputationOptions, imageDirection);

			optionsGroupManager.PointIndexForTrackedPositionsPx = IsRemovalApplied
				? usedPointsCount
				: null;

			// Partial-perspective mode sets only the point index; world-perspective mode also
			// needs the correction options.
			if (Mode == MotionRemovalMode.WorldPerspective)
			{
				optionsGroupManager.PerspectiveCorrection = new PerspectiveCorrectionOptions
				{
					Method = Method,
					Multiplier = Multiplier,
				};
			}
		}

		public override bool CheckLicenseOnLoaded(ILicenseManager licenseManager)
		{
			return licenseManager.IsFeatureAvailable(Feature.AnchorProbe);
		}
	}
}
