/*
 * Provides an IProbeViewModel whose values are fixed in code: a CrossArrow probe with a constant
 * id, a millimetre length unit, four computed items and default settings. Each computed-item group
 * is a filter over ComputedItems, so changing an item's flags moves it between groups. Anything
 * beyond the fixed data is unsupported: subscribing to VisualPropertyChanged, creating a reference
 * DTO and asking for an estimated position all throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Options;
using MideNia.Common.Options.Decorations.ProbeDecorators;
using MideNia.Common.Options.Probes;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using Sentinel.Licensing;
using WpfCanvas.Common;
using WpfCanvas.Common.Overlays.Elements.ViewModels;

namespace MideNia.Common.Canvas.ViewModels.Probes.Common;

internal class DesignProbeViewModel : IProbeViewModel
{
	#region IProbeViewModel: Properties
	/// <summary>
	/// The fixed type matches the probe type used to build PrimaryComputationOptions.
	/// </summary>
	public ProbeTypeDto Type => ProbeTypeDto.CrossArrow;

	/// <summary>
	/// The id is constant, and Alias simply returns it.
	/// </summary>
	public string Id => "Some Basic Probe";
	public string Alias => Id;
	public string OriginalIdString => string.Empty;

	public string LengthUnitName => "mm";

	public int? CorrespondenceFinderTemplateSide { get; set; } = null;
	public bool ShowCorrespondenceFinderTemplateSide { get; set; } = false;

	#region Computed Values

    /// <summary>
    /// Holds the items that cannot be averaged, copied into an array. With the list below, these
    /// are the DefectsFoundCount, EstimatedMaxStrainPercentage and LengthMillimeter items. The
    /// other groups are lazy filters that re-run each time they are enumerated.
    /// </summary>
    public IReadOnlyCollection<ComputedQuantityItem> UncategorizedComputedItems => ComputedItems
        .Where(item => !item.CanBeAveraged).ToArray();

    public IEnumerable<ComputedQuantityItem> AdvancedComputedItems => ComputedItems
		.Where(item => item.IsAdvanced);

	public bool CanDeleteByShift => true;

	/// <summary>
	/// Any() re-runs the filter on every read.
	/// </summary>
	public bool HasAdvancedComputedItems => AdvancedComputedItems.Any();
	public bool AreAdvancedComputedItemsEnabled { get; set; } = true;
	public bool AreAdvancedComputedItemsExpanded { get; set; } = true;

	public decimal AdvancedValueLowerStrainThresholdPercent { get; set; }
	public decimal AdvancedValueUpperStrainThresholdPercent { get; set; }
	public int AdvancedValueSmoothingWindowSize { get; set; }

	public IEnumerable<ComputedQuantityItem> PrecisionComputedItems => ComputedItems
		.Where(ci => ci.IsPrecision);

	public bool HasPrecisionComputedItems => PrecisionComputedItems.Any();

	public int PrecisionValuePolynomialDegree { get; set; }
	/// <summary>
	/// A polynomial of degree n needs n+1 points, so degree 3 gives a minimum of 4. The degree
	/// defaults to 0, which gives 1.
	/// </summary>
	public int MinPrecisionValueNumberOfPoints => PrecisionValuePolynomialDegree + 1;
	public int PrecisionValueNumberOfPoints { get; set; }
	public bool PrecisionValueAutomaticNumberOfPoints { get; set; }
	public bool PrecisionValueSkipMissingAndBoundaryPoints { get; set; } = false;

	/// <summary>
	/// With the list below, this yields only the SignedAverageStrainPercentage item.
	/// </summary>
	public IEnumerable<ComputedQuantityItem> AveragedComputedItems => ComputedItems
		.Where(item => item.CanBeAveraged);

	public bool HasAveragedComputedItems => AveragedComputedItems.Any();


	public bool AreAveragedComputedItemsExpanded { get; set; } = true;

    public bool AverageUntilAbsStrainThresholdPercent { get; set; } = true;

	/// <summary>
	/// Defaults to 2.5 percent, and averaging until this threshold is switched on by default.
	/// </summary>
	public decimal AbsStrainThresholdPercent { get; set; } = 2.5m;

    public PointComputationOptions TransComputationOptions { get; } 

	/// <summary>
	/// Primary computation options for the probe.
    /// </summary>
    public PointComputationOptions PrimaryComputationOptions { get; } =
        PointComputationOptions.CreateFromDto(new PointComputationOptionsDto(),
            false, ProbeTypeDto.CrossArrow);

    #endregion

    #endregion IProbeViewModel: Properties


    public bool HideProbeModificationProperties { get; set; } = false;

    #region IMarkerViewModel: Properties

	/// <summary>
	/// CanBeAveraged is set explicitly on every item, and only the SignedAverageStrainPercentage
	/// item is true. This flag alone decides the averaged and uncategorized groups.
	/// </summary>
	public IReadOnlyCollection<ComputedQuantityItem> ComputedItems { get; } = new[]
	{
		new ComputedQuantityItem(ComputedValueTypeDto.DefectsFoundCount, "Dog Count")
            { CanBeAveraged = false },
        new ComputedQuantityItem(ComputedValueTypeDto.EstimatedMaxStrainPercentage, "Dung Ball Diameter", "inch")
            { CanBeAveraged = false },
        new ComputedQuantityItem(ComputedValueTypeDto.SignedAverageStrainPercentage, "Cat Tail Length", "inch")
	        { CanBeAveraged = true },
        new ComputedQuantityItem(ComputedValueTypeDto.LengthMillimeter, "Rhino Weight", "kg")
	        { CanBeAveraged = false },
	};

    /// <summary>
    /// Empty, so the probe shows no categorized group.
    /// </summary>
    public IReadOnlyCollection<ComputedValueCategoryViewModel> CategorizedComputedItems { get; } = Array.Empty<ComputedValueCategoryViewModel>();

    public bool IsVisible { get; } = true;
	
	#endregion IMarkerViewModel: Properties
	
	#region IBaseProbeViewModel: Properties & Events
	
	public string Name { get; } = "Name";
	
	/// <summary>
	/// Hb template width.
	/// </summary>
	public int TemplateWidth { get; } = 11;
	
	/// <summary>
	/// Hb template height.
	/// </summary>
	public int TemplateHeight { get; } = 33;

	#endregion
	
	/// <summary>
	/// Mapper of coordinates.
	/// </summary>
	public IDisplayCoordinatesMapper CoordinatesMapper { get; } = new DirectDisplayCoordinatesMapper();

	/// <summary>
	/// Subscribing throws NotSupportedException, while unsubscribing does nothing, so code that
	/// only removes a handler still runs.
	/// </summary>
	public event EventHandler? VisualPropertyChanged
	{
		add { throw new NotSupportedException(); }
		remove { }
	}

	public event PropertyChangedEventHandler? PropertyChanged;

	/// <summary>
	/// Throws whatever the argument is.
	/// </summary>
	public ReferenceProbeDto TryCreateGenericReferenceDto(bool allowCoordinateMapping)
	{
		throw new NotSupportedException();
	}

	public bool HasEstimatedPosition()
	{
		throw new NotSupportedException();
	}

}
