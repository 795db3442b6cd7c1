namespace Privenex.Infrastructure.Notifications
{
    /// <summary>
    /// A modal dialog opened or closed; views drawn outside WPF hide beneath an open one.
    /// </summary>
    public class PossibleAirspaceProblemNotification
    {
        public PossibleAirspaceProblemNotification(bool anyModalDialogOpen)
        {
            AnyModalDialogOpen = anyModalDialogOpen;
        }

        public bool AnyModalDialogOpen { get; }
    }
}
