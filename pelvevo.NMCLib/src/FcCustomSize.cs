/*
 * Resize settings for conversion output, converted to NMC_FC_CUSTOM_SIZE. They give an output
 * canvas size, where the original image sits on that canvas, and a uint fill color for the area it
 * does not cover.
 */
using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// リサイズ設定を管理するクラス
    /// </summary>
    public class FcCustomSize
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FcCustomSize()
        {
            // By default resizing is off and the canvas size is zero. Nothing in this class
            // enforces the even-number rule given for the width and height, so an odd value such
            // as 641 reaches the native struct unchanged.
            Enable = false;
            OutputWidth = 0;
            OutputHeight = 0;
            ImageOffsetX = 0;
            ImageOffsetY = 0;
            BackGroundColor = 0;
        }

        /// <summary>
        /// リサイズ機能の有効/無効を指定する値を取得、設定します。
        /// true:有効 false:無効
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// 出力画像の幅を指定する値を取得、設定します。
        /// 値は2の倍数であること。
        /// </summary>
        public int OutputWidth { get; set; }

        /// <summary>
        /// 出力画像の高さを指定する値を取得、設定します。
        /// 値は2の倍数であること。
        /// </summary>
        public int OutputHeight { get; set; }

        /// <summary>
        /// 出力画像内におけるオリジナル画像のx座標を指定する値を取得、設定します。
        /// </summary>
        public int ImageOffsetX { get; set; }

        /// <summary>
        /// 出力画像内におけるオリジナル画像のy座標を指定する値を取得、設定します。
        /// </summary>
        public int ImageOffsetY { get; set; }

        /// <summary>
        /// 不足部分を塗りつぶす色を指定する値を取得、設定します。
        /// </summary>
        public uint BackGroundColor { get; set; }

        /// <summary>
        /// NMC_FC_CUSTOM_SIZEにこのオブジェクトの値を設定して返します。
        /// </summary>
        internal NMC_FC_CUSTOM_SIZE ToNative()
        {
            // Enable becomes 1 or 0. The sizes, offsets and color are copied unchanged, including
            // negative offsets.
            return new NMC_FC_CUSTOM_SIZE()
            {
                Enable = Enable == true ? 1 : 0,
                OutputWidth = OutputWidth,
                OutputHeight = OutputHeight,
                ImageOffsetX = ImageOffsetX,
                ImageOffsetY = ImageOffsetY,
                BackGroundColor = BackGroundColor,
            };
        }
    }
}
