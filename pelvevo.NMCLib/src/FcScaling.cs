using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// 拡縮設定情報を管理するクラス
    /// </summary>
    public class FcScaling
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FcScaling()
        {
            // Scaling is off by default, at actual size.
            Enable = false;
            Scale = NMC_FC_SCALE.ACTUAL;
        }

        /// <summary>
        /// スケール機能の有効/無効を指定する値を取得、設定します。
        /// true:有効 false:無効
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// 拡縮率を指定する列挙型の値を取得、設定します。
        /// </summary>
        public NMC_FC_SCALE Scale { get; set; }

        /// <summary>
        /// NMC_FC_SCALINGにこのオブジェクトの値を設定して返します。
        /// </summary>
        internal NMC_FC_SCALING ToNative()
        {
            // Enable becomes 1 or 0, and the scale enum is copied.
            return new NMC_FC_SCALING()
            {
                Enable = Enable == true ? 1 : 0,
                Scale = Scale,
            };
        }
    }
}
