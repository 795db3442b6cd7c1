/*
 * Read-only copy of the native full-size capability limits: the minimum, maximum and alignment
 * values for width, height and frame rate.
 */
using pelvevo.NMCLib.Native;


namespace pelvevo.NMCLib
{
    /// <summary>
    /// 取得可能なFull Size情報を示す構造体
    /// </summary>
    public class FszCapability
    {
        /// <summary>
        /// Only library code creates these, copying all nine values from the native struct as
        /// given.
        /// </summary>
        internal FszCapability(NMC_FSZ_CAPABILITY capability)
        {
            WidthMax = capability.WidthMax;
            WidthMin = capability.WidthMin;
            // The native fields end in Align, and here they are exposed under names ending in
            // Alignment.
            WidthAlignment = capability.WidthAlign;
            HeightMax = capability.HeightMax;
            HeightMin = capability.HeightMin;
            HeightAlignment = capability.HeightAlign;
            FrameRateMax = capability.FrameRateMax;
            FrameRateMin = capability.FrameRateMin;
            FrameRateAlignment = capability.FrameRateAlign;
        }

        /// <summary>
        /// 最大横幅を取得します。
        /// </summary>
        public int WidthMax { get; private set; }

        /// <summary>
        /// 最小横幅を取得します。
        /// </summary>
        public int WidthMin { get; private set; }

        /// <summary>
        /// 横幅のアライメント値を取得します。
        /// </summary>
        public int WidthAlignment { get; private set; }

        /// <summary>
        /// 最大高さを取得します。
        /// </summary>
        public int HeightMax { get; private set; }

        /// <summary>
        /// 最小高さを取得します。
        /// </summary>
        public int HeightMin { get; private set; }

        /// <summary>
        /// 高さのアライメント値を取得します。
        /// </summary>
        public int HeightAlignment { get; private set; }

        /// <summary>
        /// 最大フレームレートを取得します。
        /// </summary>
        public int FrameRateMax { get; private set; }

        /// <summary>
        /// 最小フレームレートを取得します。
        /// </summary>
        public int FrameRateMin { get; private set; }

        /// <summary>
        /// フレームレートのアライメント値を取得します。
        /// </summary>
        public int FrameRateAlignment { get; private set; }
    }
}
