/*
 * Collects every per-conversion option and flattens it into one NMC_FC_CONVERSION_SETTINGS: the
 * text-output flag, memory blocks, frame resampling, transform, superimpose, JPEG and AVI
 * settings. Each child's ToNative is called in turn, and each child does the same for its own
 * children.
 */
using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// ファイル変換のパラメータを管理するクラス
    /// </summary>
    public class FcConversionSettings
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FcConversionSettings()
        {
            // Text output is off by default. Each child object below is created with its own
            // defaults, so a fresh instance converts without null references.
            OutputText = false;
            // Replacing any of these children with null makes ToNative throw when it reaches that
            // child.
            MemoryBlocks = new FcMemoryBlocks();
            FrameResampling = new FcFrameResampling();
            Transform = new FcTransform();
            Superimpose = new FcSuperimpose();
            JpegImage = new FcJpeg();
            Avi = new FcAvi();
        }

        /// <summary>
        /// 出力ファイルフォーマットを指定する列挙型の値を取得、設定します。
        /// </summary>
        public NMC_FC_FILE_FORMAT FileFormat { get; set; }

        /// <summary>
        /// テキスト変換を行うか否かを指定する値を取得、設定します。
        /// </summary>
        public bool OutputText { get; set; }

        /// <summary>
        /// メモリー展開設定情報を取得、設定します。
        /// </summary>
        public FcMemoryBlocks MemoryBlocks { get; set; }

        /// <summary>
        /// フレーム再構築設定情報を取得、設定します。
        /// </summary>
        public FcFrameResampling FrameResampling { get; set; }

        /// <summary>
        /// 変形変換設定情報を取得、設定します。
        /// </summary>
        public FcTransform Transform { get; set; }

        /// <summary>
        /// SI設定情報を取得、設定します。
        /// </summary>
        public FcSuperimpose Superimpose { get; set; }

        /// <summary>
        /// JPEG変換設定情報を取得、設定します。
        /// </summary>
        public FcJpeg JpegImage { get; set; }

        /// <summary>
        /// AVI変換設定情報を取得、設定します。
        /// </summary>
        public FcAvi Avi { get; set; }

        /// <summary>
        /// NMC_FC_CONVERSION_SETTINGSにこのオブジェクトの値をセットして返します。
        /// </summary>
        internal NMC_FC_CONVERSION_SETTINGS ToNative()
        {
            // OutputText becomes an int flag, 1 for true and 0 for false. FileFormat is not
            // included here, because FcConfig sets the file format in its own native struct.
            return new NMC_FC_CONVERSION_SETTINGS()
            {
                OutputText = OutputText == true ? 1 : 0,
                MemoryBlocks = MemoryBlocks.ToNative(),
                FrameResampling = FrameResampling.ToNative(),
                Transform = Transform.ToNative(),
                Superimpose = Superimpose.ToNative(),
                JpegImage = JpegImage.ToNative(),
                Avi = Avi.ToNative(),
            };
        }
    }
}
