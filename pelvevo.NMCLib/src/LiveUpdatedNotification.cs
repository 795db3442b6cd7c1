/*
 * Reports a change in live-view state, carrying the head number supplied by the library.
 */
namespace pelvevo.NMCLib
{
    /// <summary>
    /// LIVE実行状態が変更された時に通知される情報を管理するクラス
    /// </summary>
    public class LiveUpdatedNotification : INotification
    {
        /// <summary>
        /// The number is stored as given, without any range check.
        /// </summary>
        internal LiveUpdatedNotification(int headNo)
        {
            HeadNo = headNo;
        }

        /// <summary>
        /// 通知の種類を表す列挙型の値を取得します。
        /// </summary>
        public NMC_NOTIFICATION_TYPE NotificationType => NMC_NOTIFICATION_TYPE.LIVE_UPDATED;

        /// <summary>
        /// HEADに出力されている映像の番号を取得します。
        /// </summary>
        public int HeadNo { get; private set; }
    }
}
