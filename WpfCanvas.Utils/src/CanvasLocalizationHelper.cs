using System.Linq;
using System.Reflection;

namespace WpfCanvas.Utils;

/// <summary>
/// Хелпер для получения кастомизированного описания енама
/// </summary>
public static class CanvasLocalizationHelper
{
    /// <summary>
    /// Получить описание из аннотации енама
    /// </summary>
    /// <param name="eValue">Енам для которого нужно получить описание</param>
    /// <returns>Описание</returns>
    public static string GetCanvasDescription(this System.Enum eValue)
    {
        // Combined flag values or undeclared numbers stringify to no field name, so the lookup
        // yields null.
        var field = eValue.GetType().GetRuntimeField(eValue.ToString());
        if (field == null)
            return eValue.ToString();
        // Inherited attributes are not searched.
        var attributes = field.GetCustomAttributes(typeof(CanvasDisplayAttribute), false);
        var attributesArray = attributes as object[] ?? attributes.ToArray();
        // If several are present, the first one's Name is used.
        if (attributesArray.Any())
            return ((CanvasDisplayAttribute)attributesArray.First()).Name;
        else
            return eValue.ToString();
    }
}
