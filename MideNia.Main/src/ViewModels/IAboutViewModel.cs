namespace MideNia.Main.ViewModels
{
    /// <summary>
    /// The about page: version, licence and log tail.
    /// </summary>
    public interface IAboutViewModel
    {
        string AppVersion { get; }

        string LogTail { get; }
    }
}
