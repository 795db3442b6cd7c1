using pelvevo.NMCLib.Native;
using System.Collections.Generic;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// エラー情報
    /// </summary>
    public class ErrorDetail
    {
        /// <summary>
        /// エラー発生の原因となるAPI関数の呼び出し結果を取得します。
        /// </summary>
        public NMC_RESULT Result { get; private set; }

        /// <summary>
        /// エラー発生の原因となったWin32エラーコードを取得します。
        /// </summary>
        public uint Win32ErrorCode { get; private set; }

        /// <summary>
        /// Cine Magハードウェア or Cine Testハードウェアからの返答コードを取得します。
        /// </summary>
        public List<long> InternalErrorCode { get; private set; }

        /// <summary>
        /// エラーメッセージを取得します。
        /// </summary>
        public string Message { get; private set; }
    }
}
