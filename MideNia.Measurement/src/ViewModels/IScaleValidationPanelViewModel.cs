namespace MideNia.Measurement.ViewModels
{
    /// <summary>
    /// The scale validation panel of the realtime measurement page.
    /// </summary>
    public interface IScaleValidationPanelViewModel : IRealTimeMethodSpecificViewModel
    {
    }
}
