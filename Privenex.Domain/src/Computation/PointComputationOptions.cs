/*
 * Serializable point-tracking settings: a tracking direction plus common PointOptions made of a
 * template size and motion-type flags. Two factories give preset defaults. When a group is
 * registered with an OptionsGroupManager, the flags are remapped for the probe's orientation.
 * Original keeps them as they are, Axial turns them toward the probe's own orientation, and
 * Transversal turns them toward the other one, by swapping each set vertical flag for its
 * horizontal counterpart or the reverse.
 */
using GalriNor.Tracking.Options;
using System;
using System.Runtime.Serialization;

namespace Privenex.Domain.Computation
{
	/// <summary>
	/// Point computation options(Serializable).
	/// </summary>
	[DataContract(Name = "PointComputationOptions", Namespace = "")]
	public class PointComputationOptions
	{
		[DataMember(Name = "TrackingDirection")]
		public PointTrackingDirection TrackingDirection { get; private set; }
		/// <summary>
		/// IsRequired makes data-contract deserialization fail when this member is absent.
		/// Deserialization does not run the constructor, so its null check does not cover that
		/// path.
		/// </summary>
		[DataMember(Name = "CommonOptions", IsRequired = true)]
		public PointOptions CommonOptions { get; private set; }

		public PointComputationOptions(PointTrackingDirection trackingDirection, PointOptions commonOptions)
		{
			TrackingDirection = trackingDirection;
			CommonOptions = commonOptions ?? throw new ArgumentNullException(nameof(commonOptions));
		}

		/// <summary>
		/// Original direction, a 37×37 template and all six MatchOnly flags: plain, reversed and
		/// bracing, each horizontal and vertical.
		/// </summary>
		public static PointComputationOptions CreateWithDefaults()
		{
			return new PointComputationOptions(PointTrackingDirection.Original, new PointOptions(
					new GalriNor.Types.Geometry.Size2I(37, 37),
					MotionTypes.MatchOnlyWithHorizontalMotion | MotionTypes.MatchOnlyWithReversedHorizontalMotion
					| MotionTypes.MatchOnlyWithBracingHorizontalMotion | MotionTypes.MatchOnlyWithReversedVerticalMotion
					| MotionTypes.MatchOnlyWithVerticalMotion | MotionTypes.MatchOnlyWithBracingVerticalMotion));
		}

		/// <summary>
		/// Transversal direction, an 11×11 template and only the two bracing flags.
		/// </summary>
		public static PointComputationOptions CreateWithTransversalDefaults()
		{
			return new PointComputationOptions(PointTrackingDirection.Transversal, new PointOptions(
					new GalriNor.Types.Geometry.Size2I(11, 11),
					MotionTypes.MatchOnlyWithBracingHorizontalMotion | MotionTypes.MatchOnlyWithBracingVerticalMotion));
		}

		/// <summary>
		/// Adds a group sized for referencePointCount points and fills it with the remapped common
		/// options and the translation search limit in pixels.
		/// </summary>
		internal void AddOptionsGroupToManager(int referencePointCount, int maxSearchDistancePx, 
			OptionsGroupManager optionsGroupManager, bool? isHorizontal)
		{
			if (referencePointCount <= 0)
				throw new ArgumentOutOfRangeException(nameof(referencePointCount));
			if (optionsGroupManager == null)
				throw new ArgumentNullException(nameof(optionsGroupManager));

			var optionsGroup = optionsGroupManager.AddGroup(referencePointCount);
			optionsGroup.Common = GetMappedCommonOptions(isHorizontal);
			optionsGroup.Translation.MaxSearchDistance = maxSearchDistancePx;
		}

		private PointOptions GetMappedCommonOptions(bool? isProbeHorizontal)
		{
			return new PointOptions(
				CommonOptions.TemplateSize,
				GetMappedMotionTypes(isProbeHorizontal));
		}

		internal MotionTypes GetMappedMotionTypes(bool? isProbeHorizontal)
		{
			var sentMotionTypes = CommonOptions.MotionTypes;

			// With no orientation given, the flags pass through unchanged, whatever the direction.
			if (isProbeHorizontal == null)
				return sentMotionTypes;

			MotionTypes newMotionTypes;
			switch (TrackingDirection)
			{
				case PointTrackingDirection.Original:
					{
						newMotionTypes = sentMotionTypes;
						break;
					}
				case PointTrackingDirection.Axial:
					{
						if (isProbeHorizontal.Value)
						{
							// For example, all six default flags under Axial with a horizontal
							// probe reduce to the three horizontal flags, because each vertical
							// flag is cleared and its horizontal counterpart is set.
							newMotionTypes = ReplaceSetVerticalComponentsWithHorizontal(sentMotionTypes);
						}
						else
						{
							newMotionTypes = ReplaceSetHorizontalComponentsWithVertical(sentMotionTypes);
						}
						break;
					}
				case PointTrackingDirection.Transversal:
					{
						if (isProbeHorizontal.Value)
						{
							newMotionTypes = ReplaceSetHorizontalComponentsWithVertical(sentMotionTypes);
						}
						else
						{
							newMotionTypes = ReplaceSetVerticalComponentsWithHorizontal(sentMotionTypes);
						}
						break;
					}
				default:
					// Any direction value other than the three handled ones throws.
					throw new ArgumentOutOfRangeException();
			}

			return newMotionTypes;
		}

		internal static MotionTypes ReplaceSetVerticalComponentsWithHorizontal(MotionTypes motionTypes)
		{
			// ^ binds tighter than |, so this is (flags ^ vertical) | horizontal. XOR clears the
			// flag, which is known to be set, and OR adds the counterpart. If the counterpart was
			// already set, the two merge into one.
			if (motionTypes.HasFlag(MotionTypes.MatchOnlyWithVerticalMotion))
			{
				motionTypes = motionTypes ^ MotionTypes.MatchOnlyWithVerticalMotion
					| MotionTypes.MatchOnlyWithHorizontalMotion;
			}
			if (motionTypes.HasFlag(MotionTypes.MatchOnlyWithReversedVerticalMotion))
			{
				motionTypes = motionTypes ^ MotionTypes.MatchOnlyWithReversedVerticalMotion
					| MotionTypes.MatchOnlyWithReversedHorizontalMotion;
			}
			if (motionTypes.HasFlag(MotionTypes.MatchOnlyWithBracingVerticalMotion))
			{
				motionTypes = motionTypes ^ MotionTypes.MatchOnlyWithBracingVerticalMotion
					| MotionTypes.MatchOnlyWithBracingHorizontalMotion;
			}
			// The DecideMotionTypeIndependently pair is swapped as well: ForMatching becomes
			// ForLocalViews here, and the reverse method does the opposite.
			if (motionTypes.HasFlag(MotionTypes.DecideMotionTypeIndependentlyForMatching))
			{
				motionTypes = motionTypes ^ MotionTypes.DecideMotionTypeIndependentlyForMatching
					| MotionTypes.DecideMotionTypeIndependentlyForLocalViews;
			}
			return motionTypes;
		}

		internal static MotionTypes ReplaceSetHorizontalComponentsWithVertical(MotionTypes motionTypes)
		{
			if (motionTypes.HasFlag(MotionTypes.MatchOnlyWithHorizontalMotion))
			{
				motionTypes = motionTypes ^ MotionTypes.MatchOnlyWithHorizontalMotion
					| MotionTypes.MatchOnlyWithVerticalMotion;
			}
			if (motionTypes.HasFlag(MotionTypes.MatchOnlyWithReversedHorizontalMotion))
			{
				motionTypes = motionTypes ^ MotionTypes.MatchOnlyWithReversedHorizontalMotion
					| MotionTypes.MatchOnlyWithReversedVerticalMotion;
			}
			if (motionTypes.HasFlag(MotionTypes.MatchOnlyWithBracingHorizontalMotion))
			{
				motionTypes = motionTypes ^ MotionTypes.MatchOnlyWithBracingHorizontalMotion
					| MotionTypes.MatchOnlyWithBracingVerticalMotion;
			}
			if (motionTypes.HasFlag(MotionTypes.DecideMotionTypeIndependentlyForLocalViews))
			{
				motionTypes = motionTypes ^ MotionTypes.DecideMotionTypeIndependentlyForLocalViews
					| MotionTypes.DecideMotionTypeIndependentlyForMatching;
			}
			return motionTypes;
		}
	}
}
