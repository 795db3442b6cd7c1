/*
 * Delivers download progress to subscribers, wrapping the native progress struct in a managed
 * DownloadProgress that receivers read through Progress.
 */
using System;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// ダウンロード進捗状態が通知される通知を管理するクラス
    /// </summary>
    public class DownloadingNotification : INotification
    {
        /// <summary>
        /// The native struct is copied into a new DownloadProgress, so later native updates do not
        /// change this notification.
        /// </summary>
        internal DownloadingNotification(Native.NMC_DOWNLOAD_PROGRESS progress)
        {
            Progress = new DownloadProgress(progress);
        }

        /// <summary>
        /// 通知の種類を表す列挙型の値を取得します。
        /// </summary>
        public NMC_NOTIFICATION_TYPE NotificationType => NMC_NOTIFICATION_TYPE.DOWNLOADING;

        /// <summary>
        /// ダウンロードの進捗状態を取得します。
        /// </summary>
        public DownloadProgress Progress { get; private set; }
    }
}
