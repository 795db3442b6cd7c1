/*
 * Rotation and flip settings, an enable flag, two flip flags and an angle, converted to
 * NMC_FC_ROTATION.
 */
using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// 回転設定情報を管理するクラス
    /// </summary>
    public class FcRotation
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FcRotation()
        {
            // Rotation is off, neither flip is set, and the angle is 0 degrees.
            Enable = false;
            HorizontalFlip = false;
            VerticalFlip = false;
            Angle = NMC_FC_ROTATION_ANGLE.DEGREE_0;
        }

        /// <summary>
        /// 回転機能の有効/無効を指定する値を取得、設定します。
        /// true:有効 false:無効
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// 水平リフリップの有効/無効を指定する値を取得、設定します。
        /// </summary>
        public bool HorizontalFlip { get; set; }

        /// <summary>
        /// 垂直リフリップの有効/無効を指定する値を取得、設定します。
        /// </summary>
        public bool VerticalFlip { get; set; }

        /// <summary>
        /// 回転角度を指定する列挙型の値を取得、設定します。
        /// </summary>
        public NMC_FC_ROTATION_ANGLE Angle { get; set; }

        /// <summary>
        /// NMC_FC_ROTATIONにこのオブジェクトの値を設定して返します。
        /// </summary>
        internal NMC_FC_ROTATION ToNative()
        {
            // Each bool becomes its own int flag. For example, Enable true with HorizontalFlip
            // false gives Enable 1 and HorizontalFlip 0. Angle is copied as its enum value.
            return new NMC_FC_ROTATION()
            {
                Enable = Enable == true ? 1 : 0,
                HorizontalFlip = HorizontalFlip == true ? 1 : 0,
                VerticalFlip = VerticalFlip == true ? 1 : 0,
                Angle = Angle,
            };
        }
    }
}
