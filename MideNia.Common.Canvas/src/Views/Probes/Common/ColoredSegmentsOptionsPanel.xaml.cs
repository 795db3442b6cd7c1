/*
 * Backs a colored segment options panel with dependency properties that a host binds to: the value
 * type choice, the scale range type with custom minimum, maximum and decimal places, and display
 * flags. Most value properties bind two-way by default, so edits in the panel reach the host's
 * source without a Mode setting. Three change callbacks drive the markup directly. The curvature
 * flag toggles an icon, the list of value types fills a combo box, and the scale type recomputes
 * whether the custom range is selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Privenex.Application.Requests.Methods.Dtos;
using Utils.Common.Extensions;

namespace MideNia.Common.Canvas.Views.Probes.Common
{
    public partial class ColoredSegmentsOptionsPanel : UserControl
    {
        public ColoredSegmentsOptionsPanel()
        {
            InitializeComponent();
        }

        public bool ShowValueDistribution
        {
            get => (bool)GetValue(ShowValueDistributionProperty);
            set => SetValue(ShowValueDistributionProperty, value);
        }

        /// <summary>
        /// Bindings that target this property are two-way unless they say otherwise, so a change
        /// made here flows back to the bound source.
        /// </summary>
        public static readonly DependencyProperty ShowValueDistributionProperty = DependencyProperty.Register(
            nameof(ShowValueDistribution), 
            typeof(bool),
            typeof(ColoredSegmentsOptionsPanel), new FrameworkPropertyMetadata(defaultValue: false, flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool ShowCurvatureWarning
        {
            get => (bool)GetValue(ShowCurvatureWarningProperty);
            set => SetValue(ShowCurvatureWarningProperty, value);
        }

        /// <summary>
        /// Unlike most properties here this one binds one-way by default; its value is only
        /// displayed, through the icon callback.
        /// </summary>
        public static readonly DependencyProperty ShowCurvatureWarningProperty = DependencyProperty.Register(
            nameof(ShowCurvatureWarning),
            typeof(bool),
            typeof(ColoredSegmentsOptionsPanel), new PropertyMetadata(defaultValue: false, OnShowCurvatureWarningChanged));
        
        /// <summary>
        /// Runs only when the value actually changes, so the default false never triggers it; true
        /// shows the icon and false collapses it so it takes no layout space.
        /// </summary>
        private static void OnShowCurvatureWarningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColoredSegmentsOptionsPanel me = (ColoredSegmentsOptionsPanel)d;
            var newValue = (bool)e.NewValue;
            me.CurvatureWarningIcon.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public IReadOnlyList<ColoredSegmentValueTypeDto> AvailableValueTypes
        {
            get => (IReadOnlyList<ColoredSegmentValueTypeDto>)GetValue(AvailableValueTypesProperty);
            set => SetValue(AvailableValueTypesProperty, value);
        }

        public static readonly DependencyProperty AvailableValueTypesProperty = DependencyProperty.Register(
            nameof(AvailableValueTypes),
            typeof(IReadOnlyList<ColoredSegmentValueTypeDto>),
            typeof(ColoredSegmentsOptionsPanel), 
            new FrameworkPropertyMetadata(defaultValue: null, propertyChangedCallback: OnAvailableValueTypesChanged));

        /// <summary>
        /// A null list returns early and leaves the combo box with whatever it held before, while
        /// an empty list is treated as a logic error and throws. Each item is paired with its
        /// GetDescription text, so the combo box holds value/description pairs. The selector panel
        /// is shown only for two or more types; a list of one collapses it, since there is nothing
        /// to choose.
        /// </summary>
        private static void OnAvailableValueTypesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColoredSegmentsOptionsPanel me = (ColoredSegmentsOptionsPanel)d;
            var newValue = (IReadOnlyList<ColoredSegmentValueTypeDto>)e.NewValue;
            if (newValue is null) return;
            if (newValue.Count == 0) throw new System.NotSupportedException("Logic error - there has to be at least one available value type.");
            me.ValueTypeComboBox.ItemsSource = newValue.Select((ColoredSegmentValueTypeDto item) => new KeyValuePair<ColoredSegmentValueTypeDto, string>(item, item.GetDescription()));
            me.ValueTypePanel.Visibility = newValue.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        public ColoredSegmentValueTypeDto SelectedValueType
        {
            get => (ColoredSegmentValueTypeDto)GetValue(SelectedValueTypeProperty);
            set => SetValue(SelectedValueTypeProperty, value);
        }

        /// <summary>
        /// Defaults to Deflection and binds two-way, so the user's pick reaches the host's source.
        /// </summary>
        public static readonly DependencyProperty SelectedValueTypeProperty = DependencyProperty.Register(
            nameof(SelectedValueType),
            typeof(ColoredSegmentValueTypeDto),
            typeof(ColoredSegmentsOptionsPanel), new FrameworkPropertyMetadata(defaultValue: ColoredSegmentValueTypeDto.Deflection, flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool ScaleControlsVisible
        {
            get => (bool)GetValue(ScaleControlsVisibleProperty);
            set => SetValue(ScaleControlsVisibleProperty, value);
        }

        public static readonly DependencyProperty ScaleControlsVisibleProperty = DependencyProperty.Register(
            nameof(ScaleControlsVisible),
            typeof(bool),
            typeof(ColoredSegmentsOptionsPanel), new PropertyMetadata(defaultValue: true));

        public MapScaleRangeTypeDto ScaleType
        {
            get => (MapScaleRangeTypeDto)GetValue(ScaleTypeProperty);
            set => SetValue(ScaleTypeProperty, value);
        }

        /// <summary>
        /// Defaults to Custom, which agrees with the true default of CustomScaleRangeTypeSelected;
        /// the callback fires only on change, so these two defaults must stay in step.
        /// </summary>
        public static readonly DependencyProperty ScaleTypeProperty = DependencyProperty.Register(
            nameof(ScaleType),
            typeof(MapScaleRangeTypeDto),
            typeof(ColoredSegmentsOptionsPanel), new FrameworkPropertyMetadata(defaultValue: MapScaleRangeTypeDto.Custom, flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnScaleTypeChanged));

        /// <summary>
        /// Custom gives true and any other scale type gives false.
        /// </summary>
        private static void OnScaleTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColoredSegmentsOptionsPanel me = (ColoredSegmentsOptionsPanel)d;
            me.CustomScaleRangeTypeSelected = (MapScaleRangeTypeDto)e.NewValue == MapScaleRangeTypeDto.Custom;
        }

        /// <summary>
        /// Derived flag kept by OnScaleTypeChanged; a value set directly is overwritten on the next
        /// scale type change.
        /// </summary>
        public bool CustomScaleRangeTypeSelected
        {
            get => (bool)GetValue(CustomScaleRangeTypeSelectedProperty);
            set => SetValue(CustomScaleRangeTypeSelectedProperty, value);
        }

        public static readonly DependencyProperty CustomScaleRangeTypeSelectedProperty = DependencyProperty.Register(
            nameof(CustomScaleRangeTypeSelected),
            typeof(bool),
            typeof(ColoredSegmentsOptionsPanel), new PropertyMetadata(defaultValue: true));

        /// <summary>
        /// Exposed as double but stored as int: the setter's cast truncates toward zero, so 2.9 is
        /// stored as 2 and read back as 2.0.
        /// </summary>
        public double CustomMinMaxDecimalPlaces
        {
            get => (int)GetValue(CustomMinMaxDecimalPlacesProperty);
            set => SetValue(CustomMinMaxDecimalPlacesProperty, (int)value);
        }

        public static readonly DependencyProperty CustomMinMaxDecimalPlacesProperty = DependencyProperty.Register(
            nameof(CustomMinMaxDecimalPlaces),
            typeof(int),
            typeof(ColoredSegmentsOptionsPanel), new FrameworkPropertyMetadata(defaultValue: 0, flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public double CustomMinValue
        {
            get => (double)GetValue(CustomMinValueProperty);
            set => SetValue(CustomMinValueProperty, value);
        }

        /// <summary>
        /// The default must be the double literal 0.0, because registration rejects a default whose
        /// type differs from the registered double.
        /// </summary>
        public static readonly DependencyProperty CustomMinValueProperty = DependencyProperty.Register(
            nameof(CustomMinValue),
            typeof(double),
            typeof(ColoredSegmentsOptionsPanel), new FrameworkPropertyMetadata(defaultValue: 0.0, flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public double CustomMaxValue
        {
            get => (double)GetValue(CustomMaxValueProperty);
            set => SetValue(CustomMaxValueProperty, value);
        }

        /// <summary>
        /// Starts at the same 0.0 as the minimum; no ordering between minimum and maximum is
        /// enforced here.
        /// </summary>
        public static readonly DependencyProperty CustomMaxValueProperty = DependencyProperty.Register(
            nameof(CustomMaxValue),
            typeof(double),
            typeof(ColoredSegmentsOptionsPanel),
            new FrameworkPropertyMetadata(defaultValue: 0.0, flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    }
}
