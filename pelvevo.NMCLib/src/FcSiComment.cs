/*
 * Comment overlay settings for superimposed output. They cover where the source-software name goes
 * and an optional application comment string, converted to NMC_FC_SI_COMMENT.
 */
using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// コメント設定情報を管理するクラス
    /// </summary>
    public class FcSiComment
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FcSiComment()
        {
            // Both flags are off, the position is top-left, and the comment text starts empty
            // rather than null.
            Enable = false;
            Position = NMC_FC_SI_POSITION.TOP_LEFT;
            EnableAppComment = false;
            AppCommentString = "";
        }

        /// <summary>
        /// コメント機能の有効/無効を指定する値を取得、設定します。
        /// true:有効 false:無効
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// コメント作成元ソフトウェア名の位置を指定する列挙型の値を取得、設定します。
        /// </summary>
        public NMC_FC_SI_POSITION Position { get; set; }

        /// <summary>
        /// アプリケーションコメントの有効/無効を指定する値を取得、設定します。
        /// true:有効 false:無効
        /// </summary>
        public bool EnableAppComment { get; set; }

        /// <summary>
        /// アプリケーションコメントを指定する値を取得、設定します。
        /// </summary>
        public string AppCommentString { get; set; }

        /// <summary>
        /// NMC_FC_SI_COMMENTにこのオブジェクトの値を設定して返します。
        /// </summary>
        internal NMC_FC_SI_COMMENT ToNative()
        {
            // Enable and EnableAppComment are separate flags, each becoming 1 or 0.
            // AppCommentString maps to the native szAppComment field.
            return new NMC_FC_SI_COMMENT()
            {
                Enable = Enable == true ? 1 : 0,
                Position = Position,
                EnableAppComment = EnableAppComment == true ? 1 : 0,
                szAppComment = AppCommentString,
            };
        }
    }
}
