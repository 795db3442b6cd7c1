/*
 * Holds the app's shared colors and brushes for its WPF views. Plain colors and the detection
 * brushes are created once, when the class is first used. The themed brushes are looked up by
 * resource key each time they are read, so they follow the current resources. Graph series take
 * their colors from a fixed palette that repeats through GetGraphSeriesColor.
 */
using System.Windows;
using System.Windows.Media;

namespace MideNia.Common.Resources {
    public static class Colors {
        /// <summary>
        /// These Color fields are static but not readonly, so any code can reassign them. Because
        /// Color is a struct, each reader gets its own copy of the value.
        /// </summary>
        public static Color DetectedHullsPrimaryColor = System.Windows.Media.Colors.LightSkyBlue;
        public static Color DetectedHullsSecondaryColor = System.Windows.Media.Colors.LimeGreen;
        public static Color IncludedCalibrationImagesColor = System.Windows.Media.Colors.LightSkyBlue;
        public static Color ExcludedCalibrationImagesColor = System.Windows.Media.Colors.BlueViolet;
        public static Color OverallErrorLineColor = System.Windows.Media.Colors.DodgerBlue;
        public static Color DraggableErrorLineColor = System.Windows.Media.Colors.Red;

		/// <summary>
		/// One brush instance is built per field and shared by every element that uses it.
		/// </summary>
		public static readonly SolidColorBrush ValidDetectionBrush = new SolidColorBrush(System.Windows.Media.Colors.LimeGreen);
		public static readonly SolidColorBrush SimilarDetectionBrush = new SolidColorBrush(System.Windows.Media.Colors.Yellow);
		public static readonly SolidColorBrush NoDetectionBrush = new SolidColorBrush(System.Windows.Media.Colors.Gray);

		/// <summary>
		/// Needs Application.Current to be set. Application.FindResource throws if the key is
		/// missing, and the cast fails if the resource is not a SolidColorBrush.
		/// </summary>
		public static SolidColorBrush InvalidDetectionBrush => (SolidColorBrush) Application.Current.FindResource("MaterialDesign.Brush.ValidationError");

		/// <summary>
		/// A twelve-entry palette, read only through GetGraphSeriesColor.
		/// </summary>
		private readonly static Color[] GraphSeriesColors =
		{
			Color.FromRgb(31,120,180),
			Color.FromRgb(51,160,44),
			Color.FromRgb(227,26,28),
			Color.FromRgb(255,127,0),
			Color.FromRgb(106,61,154),
			Color.FromRgb(177,89,40),
			Color.FromRgb(166,206,227),
			Color.FromRgb(178,223,138),
			Color.FromRgb(251,154,153),
			Color.FromRgb(253,191,111),
			Color.FromRgb(202,178,214),
			Color.FromRgb(255,255,153)
		};
		
		/// <summary>
		/// Each of these properties repeats the lookup on every read rather than caching the brush.
		/// </summary>
		public static SolidColorBrush PrimaryHueDarkBrush => (SolidColorBrush) Utils.Wpf.Common.Generic.LocalizableApp.FindResource("MaterialDesign.Brush.Primary.Dark");
		public static SolidColorBrush PrimaryHueDarkForegroundBrush => (SolidColorBrush) Utils.Wpf.Common.Generic.LocalizableApp.FindResource("MaterialDesign.Brush.Primary.Dark.Foreground");
		public static SolidColorBrush PrimaryHueLightBrush => (SolidColorBrush) Utils.Wpf.Common.Generic.LocalizableApp.FindResource("MaterialDesign.Brush.Primary.Light");
		public static SolidColorBrush PrimaryHueLightForegroundBrush => (SolidColorBrush) Utils.Wpf.Common.Generic.LocalizableApp.FindResource("MaterialDesign.Brush.Primary.Light.Foreground");
		public static SolidColorBrush MaterialDesignBody => (SolidColorBrush) Utils.Wpf.Common.Generic.LocalizableApp.FindResource("MaterialDesign.Brush.Foreground");
		public static SolidColorBrush MaterialDesignBodyLight => (SolidColorBrush) Utils.Wpf.Common.Generic.LocalizableApp.FindResource("MaterialDesign.Brush.ForegroundLight");
		public static SolidColorBrush MaterialDesignCardBackground => (SolidColorBrush) Utils.Wpf.Common.Generic.LocalizableApp.FindResource("MaterialDesign.Brush.Card.Background");
		public static SolidColorBrush ValidationErrorBrush => (SolidColorBrush) Utils.Wpf.Common.Generic.LocalizableApp.FindResource("MaterialDesign.Brush.ValidationError");

        /// <summary>
        /// The modulo wraps the index around the palette, so index 13 gives 13 % 12 = 1, the second
        /// color. colorIndex must not be negative, because C# keeps the sign of a remainder: -1
        /// gives -1, and the array access throws.
        /// </summary>
        public static Color GetGraphSeriesColor(int colorIndex) => GraphSeriesColors[colorIndex % GraphSeriesColors.Length];
	}
}
