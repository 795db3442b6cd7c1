/*
 * Reports a device error to subscribers, turning the native error detail into a managed
 * ErrorDetail that receivers can read through Detail.
 */
namespace pelvevo.NMCLib
{
    /// <summary>
    /// デバイスエラー発生時に通知される情報を管理するクラス
    /// </summary>
    public class DeviceErrorNotification : INotification
    {
        /// <summary>
        /// Conversion happens only here. Detail cannot be changed afterwards because its setter is
        /// private.
        /// </summary>
        internal DeviceErrorNotification(Native.NMC_ERROR_DETAIL errorDetail)
        {
            Detail = new ErrorDetail(errorDetail);
        }

        /// <summary>
        /// 通知の種類を表す列挙型の値を取得します。
        /// </summary>
        public NMC_NOTIFICATION_TYPE NotificationType => NMC_NOTIFICATION_TYPE.DEVICE_ERROR;

        /// <summary>
        /// エラー情報を取得します。
        /// </summary>
        public ErrorDetail Detail { get; private set; }
    }
}
