/*
 * Settings for an image drawn onto superimposed output, converted to NMC_FC_SI_IMAGE: an enable
 * flag, a position, a size mode, an explicit width and a margin.
 */
using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// 画像設定情報を管理するクラス
    /// </summary>
    public class FcSiImage
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FcSiImage()
        {
            // Drawing is off at actual size. ImageWidth stays 0 and, per its documentation,
            // applies only when Size selects a user-defined width.
            Enable = false;
            Position = NMC_FC_SI_POSITION.TOP_LEFT;
            Size = NMC_FC_SI_IMAGE_SIZE.ACTUAL;
            ImageWidth = 0;
            Margin = 0;
        }

        /// <summary>
        /// 画像描画機能の有効/無効を指定する値を取得、設定します。
        /// true:有効 false:無効
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// 画像の位置を指定する列挙型の値を取得、設定します。
        /// </summary>
        public NMC_FC_SI_POSITION Position { get; set; }

        /// <summary>
        /// 画像のサイズを指定する列挙型の値を取得、設定します。
        /// </summary>
        public NMC_FC_SI_IMAGE_SIZE Size { get; set; }

        /// <summary>
        /// SIImageSize=userDefinedを指定した際の幅を指定する値を取得、設定します。
        /// </summary>
        public int ImageWidth { get; set; }

        /// <summary>
        /// マージンを指定する値を取得、設定します。
        /// </summary>
        public int Margin { get; set; }

        /// <summary>
        /// NMC_FC_SI_IMAGEにこのオブジェクトの値を設定して返します。
        /// </summary>
        internal NMC_FC_SI_IMAGE ToNative()
        {
            // Enable becomes 1 or 0. The remaining values are copied unchanged, with no check that
            // ImageWidth is set when it is needed.
            return new NMC_FC_SI_IMAGE()
            {
                Enable = Enable == true ? 1 : 0,
                Position = Position,
                Size = Size,
                ImageWidth = ImageWidth,
                Margin = Margin,
            };
        }
    }
}
