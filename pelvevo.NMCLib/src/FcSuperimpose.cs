/*
 * Superimpose settings, which overlay capture information on converted output. The top-level
 * content, font and frame-time format are combined with three child objects, and ToNative merges
 * their native structs into one NMC_FC_SUPERIMPOSE.
 */
using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// SI(Superimpose:撮影情報の記載)設定情報を管理するクラス
    /// </summary>
    public class FcSuperimpose
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FcSuperimpose()
        {
            // By default nothing is overlaid, with a small font and times shown as frame numbers.
            Content = NMC_FC_SI_CONTENT.NONE;
            FontSize = NMC_FC_SI_FONT_SIZE.SMALL;
            FrameTimeFormat = NMC_FC_SI_FRAMETIME_FORMAT.FRAME;
            // The children are created here so ToNative can call them directly. Setting any of
            // them to null makes ToNative throw.
            CustomContent = new FcSiCustomContent();
            Comment = new FcSiComment();
            Image = new FcSiImage();
        }

        /// <summary>
        /// SI表示項目を指定する列挙型の値を取得、設定します。
        /// </summary>
        public NMC_FC_SI_CONTENT Content { get; set; }

        /// <summary>
        /// SIフォントサイズを指定する列挙型の値を取得、設定します。
        /// </summary>
        public NMC_FC_SI_FONT_SIZE FontSize { get; set; }

        /// <summary>
        /// SIFrameNumber、トリガからの経過時間の表示形式を指定する列挙型の値を取得、設定します。
        /// </summary>
        public NMC_FC_SI_FRAMETIME_FORMAT FrameTimeFormat { get; set; }

        /// <summary>
        /// 表示項目情報を取得します。接続中のデバイス情報の有無を指定することで出力結果を切り替える機能。
        /// (例)EventMarkを表示有とする場合、Phantom Vision 画面上でイベントの設定を行った場合にのみ、
        /// 本機能を使用。いずれかのタイミングでCameraControl.SaveSetupにてセットした状態を保存している場合は、 接続中のデバイス情報は無くても値が取得できる。
        /// </summary>
        public FcSiCustomContent CustomContent { get; set; }

        /// <summary>
        /// コメント情報を取得、設定します。
        /// </summary>
        public FcSiComment Comment { get; set; }

        /// <summary>
        /// 画像情報を取得、設定します。
        /// </summary>
        public FcSiImage Image { get; set; }

        /// <summary>
        /// NMC_FC_SUPERIMPOSEにこのオブジェクトの値を設定して返します。
        /// </summary>
        internal NMC_FC_SUPERIMPOSE ToNative()
        {
            // The enum values are copied as is, and each child is converted through its own
            // ToNative.
            return new NMC_FC_SUPERIMPOSE()
            {
                Content = Content,
                FontSize = FontSize,
                FrameTimeFormat = FrameTimeFormat,
                CustomContent = CustomContent.ToNative(),
                Comment = Comment.ToNative(),
                Image = Image.ToNative(),
            };
        }
    }
}
