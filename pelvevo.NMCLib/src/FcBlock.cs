/*
 * One frame-range entry in the memory-expansion settings. FcMemoryBlocks holds a fixed array of
 * these and converts each one through ToNative.
 */
using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// メモリー展開ブロック情報を管理するクラス
    /// </summary>
    public class FcBlock
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FcBlock()
        {
        }

        /// <summary>
        /// ファイルフォーマットがAVI以外の場合に適用されるフレーム範囲を指す列挙型の値を取得、設定します。
        /// </summary>
        public NMC_FC_FRAME_RANGE FrameRange { get; set; }

        /// <summary>
        /// 開始フレームを指定する値を取得、設定します。
        /// </summary>
        public int BeginFrame { get; set; }

        /// <summary>
        /// 終了フレームを指定する値を取得、設定します。
        /// </summary>
        public int EndFrame { get; set; }

        /// <summary>
        /// NMC_FC_BLOCKにこのオブジェクトの値を設定して返します。
        /// </summary>
        internal NMC_FC_BLOCK ToNative()
        {
            // Copies all three values unchanged. BeginFrame and EndFrame are not checked against
            // each other or against FrameRange here, so any ordering reaches the native struct.
            return new NMC_FC_BLOCK()
            {
                FrameRange = FrameRange,
                BeginFrame = BeginFrame,
                EndFrame = EndFrame,
            };
        }
    }
}
