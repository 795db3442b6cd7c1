/*
 * Reports the start of parameter synchronization, wrapping the native error detail that arrives
 * with it in a managed ErrorDetail.
 */
namespace pelvevo.NMCLib
{
    /// <summary>
    /// パラメータ同期開始通知時に通知される情報を管理するクラス
    /// </summary>
    public class SyncParamStartedNotification : INotification
    {
        /// <summary>
        /// The native struct is converted once, here. Detail cannot be changed afterwards because
        /// its setter is private.
        /// </summary>
        internal SyncParamStartedNotification(Native.NMC_ERROR_DETAIL errorDetail)
        {
            Detail = new ErrorDetail(errorDetail);
        }

        /// <summary>
        /// 通知の種類を表す列挙型の値を取得します。
        /// </summary>
        public NMC_NOTIFICATION_TYPE NotificationType => NMC_NOTIFICATION_TYPE.SYNC_PARAM_STARTED;

        /// <summary>
        /// エラー情報を取得します。
        /// </summary>
        public ErrorDetail Detail { get; private set; }
    }
}
