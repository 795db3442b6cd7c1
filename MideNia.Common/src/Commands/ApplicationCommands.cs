/*
 * Exposes two Prism composite commands, each created once per instance, so registered child
 * commands run together.
 */
using Prism.Commands;

namespace MideNia.Common.Commands
{
    internal class ApplicationCommands : IApplicationCommands
    {
        public CompositeCommand AppClosingCommand { get; } = new CompositeCommand();
        public CompositeCommand DataSeekerChangedCommand { get; } = new CompositeCommand();
    }
}
