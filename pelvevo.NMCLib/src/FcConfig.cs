/*
 * Root of the file-conversion settings. Its ToNative walks down through FcPathStrings and
 * FcConversionSettings, and each child builds its own native struct, so the whole managed tree
 * becomes one NMC_FC_CONFIG.
 */
using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// ファイル変換に必要なパラメータを管理するクラス
    /// </summary>
    public class FcConfig
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FcConfig()
        {
            // This is the fixed version constant; the private setter keeps callers from changing
            // it.
            StructureVersion = NMC_FC_CONFIG_STRUCTURE_VERSION.Value;
            // The output format defaults to AVI.
            FileFormat = NMC_FC_FILE_FORMAT.AVI;
            // Both children are created here so that ToNative can call them without null checks.
            // If either property is later set to null, ToNative throws a NullReferenceException.
            PathStrings = new FcPathStrings();
            Conv = new FcConversionSettings();
        }

        /// <summary>
        /// この構造体のバージョンを表す列挙型の値を取得、設定します。
        /// </summary>
        public NMC_FC_CONFIG_STRUCTURE_VERSION StructureVersion { get; private set; }

        /// <summary>
        /// ファイルフォーマットを指定する列挙型の値を取得、設定します。
        /// </summary>
        public NMC_FC_FILE_FORMAT FileFormat { get; set; }

        /// <summary>
        /// 出力ファイル名、出力ディレクトリ、SI画像ファイルのフルパスを取得、設定します。
        /// </summary>
        public FcPathStrings PathStrings { get; set; }

        /// <summary>
        /// 端揃え、FrameNumber設定など各種設定を取得、設定します。
        /// </summary>
        public FcConversionSettings Conv { get; set; }

        /// <summary>
        /// NMC_FC_CONFIGにこのオブジェクトの値を設定して返します。
        /// </summary>
        internal NMC_FC_CONFIG ToNative()
        {
            // The file format that reaches the native side comes from this object's FileFormat.
            return new NMC_FC_CONFIG()
            {
                StructureVersion = StructureVersion,
                FileFormat = FileFormat,
                PathStrings = PathStrings.ToNative(),
                Conv = Conv.ToNative(),
            };
        }
    }
}
