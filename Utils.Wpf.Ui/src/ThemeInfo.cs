using System.Windows;

// Themes/Generic.xaml gives NumericUpDown its look wherever the control is used.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
