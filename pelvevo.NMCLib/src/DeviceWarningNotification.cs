/*
 * Reports a device warning, turning the native warning detail into a managed WarningDetail that
 * receivers read through the WarningDetail property.
 */
namespace pelvevo.NMCLib
{
    /// <summary>
    /// デバイス警告通知が通知される通知を管理するクラス
    /// </summary>
    public class DeviceWarningNotification : INotification
    {
        /// <summary>
        /// The native struct is converted once, here. The property's setter is private, so the
        /// result stays fixed afterwards.
        /// </summary>
        internal DeviceWarningNotification(Native.NMC_DEVICE_WARNING_DETAIL warningDetail)
        {
            WarningDetail = new WarningDetail(warningDetail);
        }

        /// <summary>
        /// 通知の種類を表す列挙型の値を取得します。
        /// </summary>
        public NMC_NOTIFICATION_TYPE NotificationType => NMC_NOTIFICATION_TYPE.DEVICE_WARNING;

        /// <summary>
        /// 警告情報を取得します。
        /// </summary>
        public WarningDetail WarningDetail { get; private set; }
    }
}
