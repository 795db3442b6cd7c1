/*
 * Reports a device connection to subscribers, turning the native error detail that arrives with it
 * into a managed ErrorDetail.
 */
namespace pelvevo.NMCLib
{
    /// <summary>
    /// デバイス接続時に通知される情報を管理するクラス
    /// </summary>
    public class ConnectedNotification : INotification
    {
        /// <summary>
        /// The native struct is converted once, here. Detail has a private setter, so it stays
        /// fixed for the life of the notification.
        /// </summary>
        internal ConnectedNotification(Native.NMC_ERROR_DETAIL errorDetail)
        {
            Detail = new ErrorDetail(errorDetail);
        }

        /// <summary>
        /// 通知の種類を表す列挙型の値を取得します。
        /// </summary>
        public NMC_NOTIFICATION_TYPE NotificationType => NMC_NOTIFICATION_TYPE.CONNECTED;

        /// <summary>
        /// エラー情報を取得します。
        /// </summary>
        public ErrorDetail Detail { get; private set; }
    }
}
