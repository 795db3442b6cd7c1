using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// AVIファイルの変換設定のパラメータを管理するクラス
    /// </summary>
    public class FcAvi
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FcAvi()
        {
            // The defaults give uncompressed AVI at 30/1, which is 30 frames per second; the frame
            // rate is the numerator divided by the denominator.
            Compression = NMC_FC_AVI_COMPRESSION.UNCOMPRESSED;
            FpsNumerator = 30;
            FpsDenominator = 1;
            // The sub-settings are created here so that ToNative can dereference them; setting
            // either one to null makes conversion throw.
            SoftMJpeg = new FcJpeg();
            Custom = new FcAviCustom();
        }

        /// <summary>
        /// 圧縮形式を取得、設定します。
        /// </summary>
        public NMC_FC_AVI_COMPRESSION Compression { get; set; }

        /// <summary>
        /// 分子部 (固定:30)を取得、設定します。
        /// 本パラメータは動画のフレームレートを算出する為に使用します。
        /// </summary>
        public int FpsNumerator { get; set; }

        /// <summary>
        /// 分母部 (固定:1)を取得、設定します。
        /// 本パラメータは動画のフレームレートを算出する為に使用します。
        /// </summary>
        public int FpsDenominator { get; set; }

        /// <summary>
        /// Intel Softwere MJpeg codec用partamerterを取得します。
        /// </summary>
        public FcJpeg SoftMJpeg { get; set; }

        /// <summary>
        /// 圧縮コーデック、圧縮率の指定を行うパラメータを取得します。
        /// </summary>
        public FcAviCustom Custom { get; set; }

        /// <summary>
        /// NMC_FC_AVIにこのオブジェクトの値を設定して返します。
        /// </summary>
        /// <returns></returns>
        internal NMC_FC_AVI ToNative()
        {
            // This is a field-by-field copy, so the nested objects are converted at the moment of
            // the call and later edits are not reflected.
            return new NMC_FC_AVI()
            {
                Compression = Compression,
                FpsNumerator = FpsNumerator,
                FpsDenominator = FpsDenominator,
                SoftMJpeg = SoftMJpeg.ToNative(),
                Custom = Custom.ToNative(),
            };
        }
    }
}
