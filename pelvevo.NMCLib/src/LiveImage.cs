/*
 * One live frame: the pixel format, width, height, bit depth, stride and raw pixel buffer, plus
 * the LiveInfo string. LiveInfo has an internal setter, so library code can update it on an
 * existing instance, while the other values are fixed at construction.
 */
using pelvevo.NMCLib.Native;
using System;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// LIVE画像情報
    /// </summary>
    public class LiveImage
    {
        /// <summary>
        /// Only library code builds these. The arguments are stored without any check that the
        /// buffer length matches the width, height and stride.
        /// </summary>
        internal LiveImage(string info,
            NMC_FRAME_FORMAT format, int width, int height, int pixelBits, int stride, byte[] buffer)
        {
            LiveInfo = info;
            Format = format;
            Width = width;
            Height = height;
            PixelBits = pixelBits;
            Stride = stride;
            // The array is stored as passed, not copied, so a later write to the same array shows
            // through Buffer.
            Buffer = buffer;
        }

        /// <summary>
        /// Live実行時のキャプチャに必要な情報を取得、設定します。
        /// パラメータを変更した場合、LiveImage.LiveInfoを使用して、LiveCapture関数を実行してください。
        /// </summary>
        public string LiveInfo { get; internal set; }

        /// <summary>
        /// 画像ピクセルフォーマットを表す列挙型の値を取得します。
        /// </summary>
        public NMC_FRAME_FORMAT Format { get; private set; }

        /// <summary>
        /// 画像の幅を取得します。
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// 画像の高さを取得します。
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// 画素のビット数を取得します。
        /// </summary>
        public int PixelBits { get; private set; }

        /// <summary>
        /// 1画素毎に使用するバッファサイズを取得します。
        /// </summary>
        public int Stride { get; private set; }

        /// <summary>
        /// 画像データの入ったバッファを取得します。
        /// </summary>
        public byte[] Buffer { get; private set; }
    }
}
