using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// 端揃え情報を管理するクラス
    /// </summary>
    public class FcCropping
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FcCropping()
        {
            // Cropping is off by default, and the zero rectangle only matters once Enable is true.
            Enable = false;
            X = 0;
            Y = 0;
            Width = 0;
            Height = 0;
        }

        /// <summary>
        /// 端揃え機能の有効/無効を指定する値を取得、設定します。
        /// true:有効 false:無効
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// x座標を指定する値を取得、設定します。
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// y座標を指定する値を取得、設定します。
        /// </summary>
        public int Y { get; set; }

        /// <summary>
        /// 幅を指定する値を取得、設定します。
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// 高さを指定する値を取得、設定します。
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// NMC_FC_CROPPINGにこのオブジェクトの値を設定して返します。
        /// </summary>
        internal NMC_FC_CROPPING ToNative()
        {
            // The native field is an int, so true is written as 1 and false as 0.
            return new NMC_FC_CROPPING()
            {
                Enable = Enable == true ? 1 : 0,
                X = X,
                Y = Y,
                Width = Width,
                Height = Height,
            };
        }
    }
}
