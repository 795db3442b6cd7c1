/*
 * Image transform settings, made up of cropping, scaling, rotation and resize children, combined
 * into NMC_FC_TRANSFORM.
 */
using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// 変形設定情報を管理するクラス
    /// </summary>
    public class FcTransform
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FcTransform()
        {
            // Every child starts disabled with its own defaults. None may be null when ToNative
            // runs.
            Cropping = new FcCropping();
            Scaling = new FcScaling();
            Rotation = new FcRotation();
            CustomSize = new FcCustomSize();
        }

        /// <summary>
        /// 端揃え設定を表す構造体を取得、設定します。
        /// </summary>
        public FcCropping Cropping { get; set; }

        /// <summary>
        /// 拡縮設定を表す構造体を取得、設定します。
        /// </summary>
        public FcScaling Scaling { get; set; }

        /// <summary>
        /// 回転設定を表す構造体を設定、取得します。
        /// </summary>
        public FcRotation Rotation { get; set; }

        /// <summary>
        /// リサイズ設定を表す構造体を取得、設定します。
        /// </summary>
        public FcCustomSize CustomSize { get; set; }

        /// <summary>
        /// NMC_FC_TRANSFORMにこのオブジェクトの値を設定して返します。
        /// </summary>
        internal NMC_FC_TRANSFORM ToNative()
        {
            // Each child is converted independently. This class does not check combinations, such
            // as cropping together with custom size.
            return new NMC_FC_TRANSFORM()
            {
                Cropping = Cropping.ToNative(),
                Scaling = Scaling.ToNative(),
                Rotation = Rotation.ToNative(),
                CustomSize = CustomSize.ToNative(),
            };
        }
    }
}
