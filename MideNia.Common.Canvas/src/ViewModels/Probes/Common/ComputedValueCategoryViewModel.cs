/*
 * Groups computed quantity items under one category for display, with expand and enable state that
 * raises change notifications. It also maps each category to its value types and to a localized
 * label. The constructor calls GetDescription once, so the label stays fixed for the life of the
 * object. The mapping dictionary and the description switch cover the same twelve categories, so a
 * new category has to be added to both, or lookups fail at run time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Canvas.Resources;
using MideNia.Common.Options;

using Sentinel.Licensing;

namespace MideNia.Common.Canvas.ViewModels.Probes.Common
{
	public class ComputedValueCategoryViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Used only to compute IsAxial after construction, since the label is resolved once in the
		/// constructor.
		/// </summary>
		private readonly ComputedValueCategoryType _category;
		private bool _isExpanded;
		/// <summary>
		/// Starts true, so a new category is enabled until a caller turns it off; IsExpanded starts
		/// false.
		/// </summary>
		private bool _isEnabled = true;

		public ComputedValueCategoryViewModel(
			ComputedValueCategoryType category,
			IReadOnlyCollection<ComputedQuantityItem> computedItems,
			ILicenseManager licenseManager)
		{
			_category = category;
			// GetDescription throws NotSupportedException for the principal and directional strain
			// categories when strains are disabled, so construction fails for them in that case.
			CategoryDescription = category.GetDescription(licenseManager);
			// Stored exactly as given, with no copy and no null check.
			ComputedItems = computedItems;
		}

		public event PropertyChangedEventHandler? PropertyChanged;

		public string CategoryDescription { get; }
		public IReadOnlyCollection<ComputedQuantityItem> ComputedItems { get; }

		/// <summary>
		/// True only for the length, doubled length, velocity, acceleration and angle categories;
		/// positions, displacements and the rest give false. It is computed on each read and never
		/// notified, which holds because the category cannot change.
		/// </summary>
		public bool IsAxial =>
			_category == ComputedValueCategoryType.LengthsAndStrains || _category == ComputedValueCategoryType.DoubledLengthsAndStrains ||
			_category == ComputedValueCategoryType.Velocities || _category == ComputedValueCategoryType.Accelerations || _category == ComputedValueCategoryType.Angles;

		public bool IsEnabled
		{
			get => _isEnabled;
			set
			{
				// Equality guard: assigning the current value raises no PropertyChanged, so
				// repeated assignments stay silent.
				if (_isEnabled == value)
					return;

				_isEnabled = value;
				OnPropertyChanged();
			}
		}

		public bool IsExpanded
		{
			get => _isExpanded;
			set
			{
				if (_isExpanded == value)
					return;

				_isExpanded = value;
				OnPropertyChanged();
			}
		}

		protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	public static class ComputedValueCategoryTypeExtensions
	{
		/// <summary>
		/// Value types for each category. CurvilinearCoordinates maps to an empty array, so
		/// ContainsValueType is false for every value type there, and a category missing from this
		/// table makes the indexer throw KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<ComputedValueCategoryType, ComputedValueTypeDto[]> ComputedValueCategoryMapper = new()
		{
			[ComputedValueCategoryType.Positions] =
			[
				ComputedValueTypeDto.PositionX, ComputedValueTypeDto.PositionY, ComputedValueTypeDto.PositionZ
			],
			[ComputedValueCategoryType.LengthsAndStrains] =
				[ComputedValueTypeDto.Length, ComputedValueTypeDto.StrainPercent],
			[ComputedValueCategoryType.DoubledLengthsAndStrains] =
				[ComputedValueTypeDto.Length2X, ComputedValueTypeDto.StrainPercent2X],
			[ComputedValueCategoryType.WidthsAndTransStrains] =
				[ComputedValueTypeDto.AverageWidth, ComputedValueTypeDto.AverageDeltaWidth, ComputedValueTypeDto.AverageTransStrainPercent],
			[ComputedValueCategoryType.Displacements] =
				[ComputedValueTypeDto.PositionDeltaX, ComputedValueTypeDto.PositionDeltaY, ComputedValueTypeDto.PositionDeltaZ],
			[ComputedValueCategoryType.PrincipalStrains] =
				[ComputedValueTypeDto.AreaAvgE1Percent, ComputedValueTypeDto.AreaAvgE2Percent],
			[ComputedValueCategoryType.DirectionalStrains] =
				[ComputedValueTypeDto.AreaAvgExPercent, ComputedValueTypeDto.AreaAvgEyPercent],
			[ComputedValueCategoryType.Velocities] =
				[ComputedValueTypeDto.VelocityX, ComputedValueTypeDto.VelocityY, ComputedValueTypeDto.VelocityZ],
			[ComputedValueCategoryType.Accelerations] =
				[ComputedValueTypeDto.AccelerationX, ComputedValueTypeDto.AccelerationY, ComputedValueTypeDto.AccelerationZ],
			[ComputedValueCategoryType.Frequencies] =
				[ComputedValueTypeDto.FrequencyHzX, ComputedValueTypeDto.FrequencyHzY, ComputedValueTypeDto.FrequencyHzZ],
			[ComputedValueCategoryType.Angles] =
				[ComputedValueTypeDto.CcwAngleDegreesYZ, ComputedValueTypeDto.CcwAngleDegreesXZ, ComputedValueTypeDto.CcwAngleDegreesXY],
			[ComputedValueCategoryType.CurvilinearCoordinates] =
				[],
		};

		/// <summary>
		/// Linear search of the category's array: Velocities with VelocityY gives true, and
		/// Positions with Length gives false.
		/// </summary>
		public static bool ContainsValueType(this ComputedValueCategoryType categoryType, ComputedValueTypeDto valueType)
		{
			return ComputedValueCategoryMapper[categoryType].Contains(valueType);
		}

		public static string GetDescription(this ComputedValueCategoryType categoryType, ILicenseManager licenseManager)
		{
			// The flag is the negation of the feature check. When the feature is reported
			// available, strainsEnabled is false, the labels without strains are used, and the two
			// strain-only categories throw.
			var strainsEnabled = !licenseManager.IsFeatureAvailable(Feature.CouponFullFeaturesModule);
			// An enum value outside the twelve named cases, such as a cast integer, throws
			// ArgumentOutOfRangeException.
			return categoryType switch
			{
				ComputedValueCategoryType.Positions                => Strings.Positions,
				ComputedValueCategoryType.LengthsAndStrains        => strainsEnabled ? Strings.LengthsAndStrains : Strings.Lengths,
				ComputedValueCategoryType.DoubledLengthsAndStrains => strainsEnabled ? Strings.DoubledLengthsAndStrains : Strings.DoubledLengths,
				ComputedValueCategoryType.WidthsAndTransStrains    => strainsEnabled ? Strings.WidthsAndTransStrains : Strings.Widths,
				ComputedValueCategoryType.Displacements            => Strings.Displacements,
				ComputedValueCategoryType.PrincipalStrains         => strainsEnabled ? Strings.PrincipalStrains : throw new NotSupportedException("Principal strains are not supported when strain values are disabled by the license."),
				ComputedValueCategoryType.DirectionalStrains       => strainsEnabled ? Strings.DirectionalStrains : throw new NotSupportedException("Directional strains are not supported when strain values are disabled by the license."),
				ComputedValueCategoryType.Velocities               => Strings.Velocities,
				ComputedValueCategoryType.Accelerations            => Strings.Accelerations,
				ComputedValueCategoryType.Frequencies              => Strings.Frequencies,
				ComputedValueCategoryType.Angles                   => Strings.Angles,
				ComputedValueCategoryType.CurvilinearCoordinates   => Strings.CurvilinearCoordinates,
				_                                                  => throw new ArgumentOutOfRangeException(nameof(categoryType), categoryType, null)
			};
		}
	}
}
