/*
 * Reports a device disconnection, turning the native error detail that arrives with it into a
 * managed ErrorDetail.
 */
namespace pelvevo.NMCLib
{
    /// <summary>
    /// デバイス切断通知時に通知される情報を管理するクラス
    /// </summary>
    public class DisconnectedNotification : INotification
    {
        /// <summary>
        /// Conversion happens only at construction. Detail is read-only to callers from then on.
        /// </summary>
        internal DisconnectedNotification(Native.NMC_ERROR_DETAIL errorDetail)
        {
            Detail = new ErrorDetail(errorDetail);
        }

        /// <summary>
        /// 通知の種類を表す列挙型の値を取得します。
        /// </summary>
        public NMC_NOTIFICATION_TYPE NotificationType => NMC_NOTIFICATION_TYPE.DISCONNECTED;

        /// <summary>
        /// エラー情報を取得します。
        /// </summary>
        public ErrorDetail Detail { get; private set; }
    }
}
