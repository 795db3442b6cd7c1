/*
 * JPEG quality setting, converted to NMC_FC_JPEG. FcConversionSettings and FcAvi each hold their
 * own instance.
 */
using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// JPEGファイルの変換設定のパラメータを管理するクラス
    /// </summary>
    public class FcJpeg
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FcJpeg()
        {
            // Quality starts at 0. No range is enforced here.
            Quality = 0;
        }

        /// <summary>
        /// 画質を指定する値を取得、設定します。
        /// </summary>
        public uint Quality { get; set; }

        /// <summary>
        /// NMC_FC_JPEGにこのオブジェクトの値を設定して返します。
        /// </summary>
        internal NMC_FC_JPEG ToNative()
        {
            return new NMC_FC_JPEG()
            {
                Quality = Quality,
            };
        }
    }
}
