namespace Privenex.Application.Requests.Methods.Notifications
{
    /// <summary>
    /// Notifiction that off offline method was successfully opened.
    /// </summary>
    public class OfflineMethodResultsOpenedNotification : MethodPostProcessNotification
    {
        /// <summary>
        /// Initializes the notification. 
        /// </summary>
        public OfflineMethodResultsOpenedNotification(string methodId, bool is3D) :
            base(methodId, is3D)
        {
        }
    }
}
