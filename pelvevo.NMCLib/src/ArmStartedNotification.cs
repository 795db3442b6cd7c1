/*
 * Marker notification with no payload, raised after an Arm command; receivers tell it apart from
 * others only by the fixed ARM_STARTED value of NotificationType.
 */
namespace pelvevo.NMCLib
{
    /// <summary>
    /// Armコマンド発行後に通知される通知を管理するクラス
    /// </summary>
    public class ArmStartedNotification : INotification
    {
        /// <summary>
        /// Internal, so only library code can create instances.
        /// </summary>
        internal ArmStartedNotification()
        {
        }

        /// <summary>
        /// 通知の種類を表す列挙型の値を取得します。
        /// </summary>
        public NMC_NOTIFICATION_TYPE NotificationType => NMC_NOTIFICATION_TYPE.ARM_STARTED;
    }
}
