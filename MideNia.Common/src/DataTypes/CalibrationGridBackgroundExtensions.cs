namespace MideNia.Common.DataTypes;

/// <summary>
///     Методы расширения для работы с типом фона сетки калибровки
/// </summary>
public static class CalibrationGridBackgroundExtensions
{
	/// <summary>
	///     Определяет, что сетка калибровки имеет светлый фон.
	/// </summary>
	/// <param name="backgroundType">Тип фона сетки калибровки.</param>
	/// <returns>Признак, что сетка калибровки имеет светлый фон.</returns>
	public static bool IsLightBackground(this CalibrationGridBackgroundType backgroundType)
	{
		// Any value other than Light, not just Dark, counts as not light.
		return backgroundType == CalibrationGridBackgroundType.Light;
	}
	
	/// <summary>
	///     Приобразует флаг светлого фона сетки калибровки к типу <see cref="CalibrationGridBackgroundType" />.
	/// </summary>
	/// <param name="lightBackground">Признак, что сетка калибровки имеет светлый фон.</param>
	/// <returns>Ссылка на набор значений типа <see cref="CalibrationGridBackgroundType" /></returns>
	public static CalibrationGridBackgroundType ToGridBackgroundType(this bool lightBackground)
	{
		// False always maps to Dark, so a round trip through IsLightBackground turns any non-Light
		// value into Dark.
		return lightBackground
			? CalibrationGridBackgroundType.Light
			: CalibrationGridBackgroundType.Dark;
	}
}
