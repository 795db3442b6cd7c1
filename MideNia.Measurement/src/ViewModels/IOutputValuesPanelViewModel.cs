namespace MideNia.Measurement.ViewModels
{
    /// <summary>
    /// The output values (and their tare) of the realtime measurement page.
    /// </summary>
    public interface IOutputValuesPanelViewModel : IRealTimeMethodSpecificViewModel
    {
    }
}
