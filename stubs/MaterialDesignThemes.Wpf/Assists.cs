// Stand-in for MaterialDesignThemes.Wpf, which no registry here serves: the attached settings and template markers the views set.
using System.Windows;

namespace MaterialDesignThemes.Wpf
{
    public static class ButtonProgressAssist
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.RegisterAttached(
            "Value", typeof(double), typeof(ButtonProgressAssist), new PropertyMetadata(0d));

        public static readonly DependencyProperty IsIndicatorVisibleProperty = DependencyProperty.RegisterAttached(
            "IsIndicatorVisible", typeof(bool), typeof(ButtonProgressAssist), new PropertyMetadata(false));

        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.RegisterAttached(
            "IsIndeterminate", typeof(bool), typeof(ButtonProgressAssist), new PropertyMetadata(false));

        public static void SetValue(DependencyObject element, double value) => element.SetValue(ValueProperty, value);

        public static void SetIsIndicatorVisible(DependencyObject element, bool value) => element.SetValue(IsIndicatorVisibleProperty, value);

        public static void SetIsIndeterminate(DependencyObject element, bool value) => element.SetValue(IsIndeterminateProperty, value);
    }

    public static class TreeViewAssist
    {
        /// <summary>
        /// An empty template: the tree item shows nothing besides its header.
        /// </summary>
        public static DataTemplate SuppressAdditionalTemplate { get; } = new DataTemplate();
    }
}
