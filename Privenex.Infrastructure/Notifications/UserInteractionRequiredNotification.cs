namespace Privenex.Infrastructure.Notifications
{
    /// <summary>
    /// A prompt waiting for the user opened or closed.
    /// </summary>
    public class UserInteractionRequiredNotification
    {
        public UserInteractionRequiredNotification(bool userPromptOpen)
        {
            UserPromptOpen = userPromptOpen;
        }

        public bool UserPromptOpen { get; }
    }
}
