/*
 * Reports an error inside the library itself, wrapping the native error detail in a managed
 * ErrorDetail.
 */
using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// ライブラリ内部エラー発生通知時に通知される情報を管理するクラス
    /// </summary>
    public class LibraryErrorNotification : INotification
    {
        /// <summary>
        /// The native struct is converted once. Detail stays fixed afterwards because its setter is
        /// private.
        /// </summary>
        internal LibraryErrorNotification(NMC_ERROR_DETAIL errorDetail)
        {
            Detail = new ErrorDetail(errorDetail);
        }

        /// <summary>
        /// 通知の種類を表す列挙型の値を取得します。
        /// </summary>
        public NMC_NOTIFICATION_TYPE NotificationType => NMC_NOTIFICATION_TYPE.LIBRARY_ERROR;

        /// <summary>
        /// エラー情報を取得します。
        /// </summary>
        public ErrorDetail Detail { get; private set; }
    }
}
