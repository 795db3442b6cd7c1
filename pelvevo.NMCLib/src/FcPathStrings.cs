/*
 * Output directory, output base name and superimpose image path for a conversion, copied into the
 * native NMC_FC_PATH_STRINGS.
 */
using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// 出力ファイル名、出力ディレクトリ、SI画像ファイルのフルパスを管理するクラス
    /// </summary>
    public class FcPathStrings
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FcPathStrings()
        {
            // Each path starts as an empty string instead of null, so ToNative passes a null
            // string only if a caller assigns one.
            OutputDirectoryPath = "";
            OutputBaseName = "";
            SiImageFilePath = "";
        }

        /// <summary>
        /// 出力ディレクトリのパスを取得、設定します。
        /// </summary>
        public string OutputDirectoryPath { get; set; }

        /// <summary>
        /// 出力ファイル名を取得、設定します。
        /// </summary>
        public string OutputBaseName { get; set; }

        /// <summary>
        /// SI画像のファイルパスを取得、設定します。
        /// </summary>
        public string SiImageFilePath { get; set; }

        /// <summary>
        /// NMC_FC_PATH_STRINGSにこのオブジェクトの値を設定して返します。
        /// </summary>
        internal NMC_FC_PATH_STRINGS ToNative()
        {
            // The strings are assigned to the native struct fields as they are, without any path
            // checks or normalization.
            return new NMC_FC_PATH_STRINGS()
            {
                OutputDirectoryPath = OutputDirectoryPath,
                OutputBaseName = OutputBaseName,
                SiImageFilePath = SiImageFilePath,
            };
        }
    }
}
