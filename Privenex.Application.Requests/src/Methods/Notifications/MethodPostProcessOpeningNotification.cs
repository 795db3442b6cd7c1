namespace Privenex.Application.Requests.Methods.Notifications
{
    /// <summary>
    /// Notifiction that off offline method is being opened.
    /// </summary>
    public class MethodPostProcessOpeningNotification : MethodPostProcessNotification
    {
        /// <summary>
        /// Initializes the notification. 
        /// </summary>
        public MethodPostProcessOpeningNotification(string methodId, bool is3D) :
            base(methodId, is3D)
        {

        }
    }
}
