using Prism.Commands;

namespace MideNia.Common.Commands
{
    /// <summary>
    /// Application-wide composite commands that modules register their handlers with.
    /// </summary>
    public interface IApplicationCommands
    {
        CompositeCommand AppClosingCommand { get; }
        CompositeCommand DataSeekerChangedCommand { get; }
    }
}
