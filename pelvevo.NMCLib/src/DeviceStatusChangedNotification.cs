/*
 * Reports a change in camera device state, carrying the native status-change value unchanged as
 * EventId.
 */
namespace pelvevo.NMCLib
{
    /// <summary>
    /// カメラデバイス状態が変更された時に通知される情報を管理するクラス
    /// </summary>
    public class DeviceStatusChangedNotification : INotification
    {
        /// <summary>
        /// Internal, so only the library creates these. The enum value is stored as passed, without
        /// any range check.
        /// </summary>
        internal DeviceStatusChangedNotification(NMC_DEVICE_STATUS_CHANGED eventId)
        {
            EventId = eventId;
        }

        /// <summary>
        /// 通知の種類を表す列挙型の値を取得します。
        /// </summary>
        public NMC_NOTIFICATION_TYPE NotificationType => NMC_NOTIFICATION_TYPE.DEVICE_STATUS_CHANGED;

        /// <summary>
        /// 通知イベントの種類を表す列挙型の値を取得します。
        /// </summary>
        public NMC_DEVICE_STATUS_CHANGED EventId { get; private set; }
    }
}
