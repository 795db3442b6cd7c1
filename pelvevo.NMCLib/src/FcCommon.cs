/*
 * Basic conversion-mode settings, namely a fixed structure version and the chosen conversion
 * method, converted to the native NMC_FC_COMMON struct.
 */
using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// 変換モードの基本情報を管理するクラス
    /// </summary>
    public class FcCommon
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FcCommon()
        {
            // StructureVersion has a private setter, so every instance carries
            // NMC_FC_COMMON_STRUCTURE_VERSION.Value and callers cannot change it.
            StructureVersion = NMC_FC_COMMON_STRUCTURE_VERSION.Value;
            // The method stays NOT_SPECIFIED until a caller assigns one.
            ConversionMethod = NMC_FC_CONVERSION_METHOD.NOT_SPECIFIED;
        }

        /// <summary>
        /// この構造体のバージョンを表す列挙型の値を取得します。
        /// </summary>
        public NMC_FC_COMMON_STRUCTURE_VERSION StructureVersion { get; private set; }

        /// <summary>
        /// 変換方式を指定する列挙型の値を取得、設定します。
        /// 指定値→NMC_FC_CONVERSION_METHOD列挙型の定義を参照のこと
        /// </summary>
        public NMC_FC_CONVERSION_METHOD ConversionMethod { get; set; }

        /// <summary>
        /// NMC_FC_COMMONにこのオブジェクトの値を設定して返します。
        /// </summary>
        internal NMC_FC_COMMON ToNative()
        {
            // Both values are copied as enum values, with no range check.
            return new NMC_FC_COMMON()
            {
                StructureVersion = StructureVersion,
                ConversionMethod = ConversionMethod,
            };
        }
    }
}
