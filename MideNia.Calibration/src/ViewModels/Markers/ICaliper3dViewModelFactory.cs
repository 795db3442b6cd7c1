namespace MideNia.Calibration.ViewModels.Markers
{
  /// <summary>
  /// Фабрика для створення Caliper3dViewModel.
  /// </summary>
  public interface ICaliper3dViewModelFactory
  {
    /// <summary>
    /// Створення Caliper з 3D-координатами.
    /// </summary>
    /// <param name="line">3D-лінія.</param>
    /// <param name="mapper">Маппер для приведення координат.</param>
    /// <param name="cameraPairIndex">Індекс стереопари камер (0-базований).</param>
    /// <param name="templateSide">Сторона шаблону.</param>
    /// <returns>Новий екземпляр Caliper3dViewModel.</returns>
    Caliper3dViewModel Create(
      GalriNor.Types.Geometry.Lines.Line3D line,
      GalriNor.Types.Calibration.IDisplayCoordinatesMapper mapper,
      int cameraPairIndex,
      int templateSide);
  }
}
