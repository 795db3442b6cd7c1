/*
 * Reports a mode change, carrying the new NMC_MODE value.
 */
namespace pelvevo.NMCLib
{
    /// <summary>
    /// モードが変更された時に通知される情報を管理するクラス
    /// </summary>
    public class ModeChangedNotification : INotification
    {
        /// <summary>
        /// The enum value is stored as passed.
        /// </summary>
        internal ModeChangedNotification(NMC_MODE mode)
        {
            Mode = mode;
        }

        /// <summary>
        /// 通知の種類を表す列挙型の値を取得します。
        /// </summary>
        public NMC_NOTIFICATION_TYPE NotificationType => NMC_NOTIFICATION_TYPE.MODE_CHANGED;

        /// <summary>
        /// モードを表す列挙型の値を取得します。
        /// </summary>
        public NMC_MODE Mode { get; private set; }
    }
}
