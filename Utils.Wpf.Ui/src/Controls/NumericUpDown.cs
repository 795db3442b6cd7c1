/*
 * Registers dependency properties for value, range, step and decimals, with a coerce callback on
 * Value that first runs the virtual CoerceValue hook, then clamps, then rounds. Changing MinValue,
 * MaxValue or DecimalPlaces re-runs that coercion on the current value. The Increase and Decrease
 * routed commands are bound per instance and add or subtract Increment through the Value setter,
 * so stepped values pass the same coercion.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Utils.Wpf.Ui.Controls;

/// <summary>
/// A number box with up and down buttons. Every new value passes CoerceValue, is kept within MinValue..MaxValue and is
/// rounded to DecimalPlaces. Its look comes from Themes/Theme.NumericUpDown.xaml.
/// </summary>
public class NumericUpDown : Control
{
	public static readonly RoutedCommand IncreaseCommand = new(nameof(IncreaseCommand), typeof(NumericUpDown));
	public static readonly RoutedCommand DecreaseCommand = new(nameof(DecreaseCommand), typeof(NumericUpDown));

	/// <summary>
	/// Value has coercion but no change callback; two-way binding is the default, so a coerced
	/// value flows back to the bound source.
	/// </summary>
	public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
		nameof(Value), typeof(decimal), typeof(NumericUpDown),
		new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, OnCoerceValue));

	/// <summary>
	/// Defaults span the whole decimal range, so without settings only rounding constrains Value.
	/// </summary>
	public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
		nameof(MinValue), typeof(decimal), typeof(NumericUpDown), new PropertyMetadata(decimal.MinValue, OnRangeChanged));

	public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
		nameof(MaxValue), typeof(decimal), typeof(NumericUpDown), new PropertyMetadata(decimal.MaxValue, OnRangeChanged));

	public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
		nameof(Increment), typeof(decimal), typeof(NumericUpDown), new PropertyMetadata(1m));

	/// <summary>
	/// Shares OnRangeChanged so changing the decimals re-rounds the current value; negative values
	/// or values above 28 make Math.Round throw.
	/// </summary>
	public static readonly DependencyProperty DecimalPlacesProperty = DependencyProperty.Register(
		nameof(DecimalPlaces), typeof(int), typeof(NumericUpDown), new PropertyMetadata(2, OnRangeChanged));

	static NumericUpDown()
	{
		// Makes WPF look up the style keyed by this type in the theme dictionary instead of the
		// Control style.
		DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));
	}

	public NumericUpDown()
	{
		// Example: Value 9.5, Increment 1, MaxValue 10 gives 10.5, which coercion clamps to 10.
		CommandBindings.Add(new CommandBinding(IncreaseCommand, (s, e) => Value += Increment));
		CommandBindings.Add(new CommandBinding(DecreaseCommand, (s, e) => Value -= Increment));
	}

	public decimal Value { get => (decimal)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

	public decimal MinValue { get => (decimal)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }

	public decimal MaxValue { get => (decimal)GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }

	public decimal Increment { get => (decimal)GetValue(IncrementProperty); set => SetValue(IncrementProperty, value); }

	public int DecimalPlaces { get => (int)GetValue(DecimalPlacesProperty); set => SetValue(DecimalPlacesProperty, value); }

	/// <summary>
	/// Lets a derived control adjust a new value, knowing the old one; the base keeps it as it is.
	/// </summary>
	protected virtual decimal CoerceValue(decimal newValue, decimal oldValue) => newValue;

	private static object OnCoerceValue(DependencyObject d, object baseValue)
	{
		var control = (NumericUpDown)d;
		// Coercion runs before the new value is stored, so control.Value is still the old value
		// here.
		var value = control.CoerceValue((decimal)baseValue, control.Value);
		// If MinValue exceeds MaxValue, Math.Min is applied last, so MaxValue wins.
		value = Math.Min(Math.Max(value, control.MinValue), control.MaxValue);
		// Math.Round on decimal rounds midpoints to even: with DecimalPlaces 1, 3.45 becomes 3.4
		// and 3.55 becomes 3.6.
		return Math.Round(value, control.DecimalPlaces);
	}

	/// <summary>
	/// WPF re-coerces from the last value set, not the coerced one, so narrowing the range and
	/// widening it again can restore a value cut in between.
	/// </summary>
	private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		=> d.CoerceValue(ValueProperty);
}
