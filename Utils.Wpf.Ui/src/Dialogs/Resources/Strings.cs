using System.Globalization;
using System.Resources;

namespace Utils.Wpf.Ui.Dialogs.Resources;

/// <summary>
/// The dialogs' captions, looked up in Strings.resx for the current UI culture.
/// </summary>
public static class Strings
{
	private static ResourceManager? _resourceManager;

	public static ResourceManager ResourceManager =>
		_resourceManager ??= new ResourceManager("Utils.Wpf.Ui.Dialogs.Resources.Strings", typeof(Strings).Assembly);

	public static CultureInfo? Culture { get; set; }

	/// <summary>Looks up a localized string similar to I confirm.</summary>
	public static string Dialog_Checkbox => ResourceManager.GetString(nameof(Dialog_Checkbox), Culture)!;

	/// <summary>Looks up a localized string similar to OK.</summary>
	public static string Dialog_Ok => ResourceManager.GetString(nameof(Dialog_Ok), Culture)!;

	/// <summary>Looks up a localized string similar to Cancel.</summary>
	public static string Dialog_Cancel => ResourceManager.GetString(nameof(Dialog_Cancel), Culture)!;

	/// <summary>Looks up a localized string similar to Yes.</summary>
	public static string Dialog_Yes => ResourceManager.GetString(nameof(Dialog_Yes), Culture)!;

	/// <summary>Looks up a localized string similar to No.</summary>
	public static string Dialog_No => ResourceManager.GetString(nameof(Dialog_No), Culture)!;
}
