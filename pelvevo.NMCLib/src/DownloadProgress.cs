/*
 * Immutable snapshot of one download step, copied field by field from the native progress struct.
 * Because every setter is private, each new progress report needs a new instance.
 */
using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// ダウンロードの進捗状態
    /// </summary>
    public class DownloadProgress
    {
        /// <summary>
        /// Only library code can build these. The values are taken as given, without validation.
        /// </summary>
        internal DownloadProgress(NMC_DOWNLOAD_PROGRESS progress)
        {
            State = progress.State;
            // Frames and size are tracked as separate pairs, and a ratio can come from either one.
            // For example, Count 50 of TotalCount 200 is 25%. A TotalCount of 0 would make such a
            // division fail, and nothing here guards against it.
            Count = progress.Count;
            TotalCount = progress.TotalCount;
            Size = progress.Size;
            TotalSize = progress.TotalSize;
        }

        /// <summary>
        /// ダウンロードの処理状態を取得します。
        /// </summary>
        public NMC_DOWNLOAD_STATE State { get; private set; }

        /// <summary>
        /// ダウンロード済みのフレーム数を取得します。
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// ダウンロードする総フレーム数を取得します。
        /// </summary>
        public int TotalCount { get; private set; }

        /// <summary>
        /// ダウンロード済みのサイズを取得します。
        /// </summary>
        public long Size { get; private set; }

        /// <summary>
        /// ダウンロードする総サイズを取得します。
        /// </summary>
        public long TotalSize { get; private set; }
    }
}
