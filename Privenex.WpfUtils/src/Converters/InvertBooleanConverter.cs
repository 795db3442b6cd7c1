/*
 * Inverts a boolean through the library's BooleanConverter base, so true gives false and false
 * gives true.
 */
using MaterialDesignThemes.Wpf.Converters;

namespace Privenex.WpfUtils.Converters;

internal class InvertBooleanConverter() : BooleanConverter<bool>(false, true);
