/*
 * Frame-resampling settings, an enable flag and a target rate, converted to the native
 * NMC_FC_FRAME_RESAMPLING struct.
 */
using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// フレーム再構築情報を管理するクラス
    /// </summary>
    public class FcFrameResampling
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FcFrameResampling()
        {
            // Resampling is off with a rate of 0. A rate set here is not checked for range.
            Enable = false;
            ResamplingFrameRate = 0;
        }

        /// <summary>
        /// フレーム再構築機能の有効/無効を指定する値を取得、設定します。
        /// true:有効 false:無効
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// 出力フレーム数を指定する値を取得、設定します。
        /// </summary>
        public int ResamplingFrameRate { get; set; }

        /// <summary>
        /// NMC_FC_FRAME_RESAMPLINGにこのオブジェクトの値を設定して返します。
        /// </summary>
        internal NMC_FC_FRAME_RESAMPLING ToNative()
        {
            // Enable becomes an int flag, 1 or 0. The rate is copied as is.
            return new NMC_FC_FRAME_RESAMPLING()
            {
                Enable = Enable == true ? 1 : 0,
                ResamplingFrameRate = ResamplingFrameRate,
            };
        }
    }
}
