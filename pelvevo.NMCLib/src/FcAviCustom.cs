using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// 圧縮コーデック、圧縮率の指定を行うパラメータを管理するクラス
    /// </summary>
    public class FcAviCustom
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FcAviCustom()
        {
            // All zero by default; OptionData stays null unless a buffer is set.
            Fcc = 0;
            KeyFrameEvery = 0;
            Quality = 0;
            BytesPerSecond = 0;
            OptionData = null;
        }

        /// <summary>
        /// FOURCC 圧縮コーデックのFOURCCを指定する値を取得、設定します。
        /// 例) xvidを指定する場合は'xvid'という文字列を1文字ずつ16進値に変換し下記の様に
        /// 指定します。 'x' = 0x78 'v' = 0x76 'i' = 0x69 'd' = 0x64 xvidコーデックのパラメータ
        /// = ( 0x78 << 24 ) | ( 0x76 << 16 ) | ( 0x69 << 8 ) | 0x64
        /// </summary>
        public uint Fcc { get; set; }

        /// <summary>
        /// 全フレームを挿入する場合は0、全て可変間隔の場合は-1、 その他は指定数ごとのフレーム間隔を取得、設定します。
        /// </summary>
        public uint KeyFrameEvery { get; set; }

        /// <summary>
        /// 対応した圧縮コーデック設定時、圧縮率を取得、設定します。
        /// </summary>
        public uint Quality { get; set; }

        /// <summary>
        /// 対応した圧縮コーデック設定時、圧縮率(適正品質確保)を取得、設定します。 Fcc設定時はこの設定に優先します。
        /// </summary>
        public uint BytesPerSecond { get; set; }

        /// <summary>
        /// 指定した圧縮コーデックにパラメータとして渡すバッファを取得、設定します。
        /// </summary>
        public byte[] OptionData { get; set; }

        /// <summary>
        /// NMC_FC_AVI_CUSTOM構造体にこのオブジェクトの値をセットして返します。
        /// </summary>
        /// <returns></returns>
        internal NMC_FC_AVI_CUSTOM ToNative()
        {
            // OptionData is passed by reference as it stands, and a null buffer is handed on as
            // null.
            return new NMC_FC_AVI_CUSTOM()
            {
                Fcc = Fcc,
                KeyFrameEvery = KeyFrameEvery,
                Quality = Quality,
                BytesPerSecond = BytesPerSecond,
                OptionData = OptionData,
            };
        }
    }
}
