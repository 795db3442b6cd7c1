using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// 表示項目情報を管理するクラス
    /// </summary>
    public class FcSiCustomContent
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FcSiCustomContent()
        {
            // Every display item is off by default, and both strings start empty rather than null.
            ID = false;
            SceneNumber = false;
            TriggerTimingSetting = false;
            TriggerTime = false;
            Frame = false;
            NameTitle = false;
            Name = false;
            CID = false;
            FrameRate = false;
            Shutter = false;
            DeviceType = false;
            EventMark = false;
            T0Mark = false;
            IrigLock = false;
            Event2 = false;
            // NameTitleString replaces the Name title and NameString supplies free text; both are
            // copied to the native sz fields as they stand.
            NameTitleString = "";
            NameString = "";
        }

        /// <summary>
        /// IDの有無を指定する値を取得、設定します。
        /// true:有 false:無
        /// </summary>
        public bool ID { get; set; }

        /// <summary>
        /// シーン番号の有無を指定する値を取得、設定します。
        /// true:有 false:無
        /// </summary>
        public bool SceneNumber { get; set; }

        /// <summary>
        /// トリガ時刻設定内容の有無を指定する値を取得、設定します。
        /// true:有 false:無
        /// </summary>
        public bool TriggerTimingSetting { get; set; }

        /// <summary>
        /// トリガ時刻の有無を指定する値を取得、設定します。
        /// true:有 false:無
        /// </summary>
        public bool TriggerTime { get; set; }

        /// <summary>
        /// Frameの有無を指定する値を取得、設定します。
        /// true:有 false:無
        /// </summary>
        public bool Frame { get; set; }

        /// <summary>
        /// Name項目のタイトル("Name:")の有無を指定する値を取得、設定します。
        /// NameStringに値を入れた場合に有効。true:有 false:無
        /// </summary>
        public bool NameTitle { get; set; }

        /// <summary>
        /// CineMag Uニックネームの有無を指定する値を取得、設定します。
        /// true:有 false:無
        /// </summary>
        public bool Name { get; set; }

        /// <summary>
        /// カメラID(カメラ毎の一意情報)の有無を指定する値を取得、設定します。
        /// true:有 false:無
        /// </summary>
        public bool CID { get; set; }

        /// <summary>
        /// フレームレートの有無を指定する値を取得、設定します。
        /// true:有 false:無
        /// </summary>
        public bool FrameRate { get; set; }

        /// <summary>
        /// シャッタ速度の有無を指定する値を取得、設定します。
        /// true:有 false:無
        /// </summary>
        public bool Shutter { get; set; }

        /// <summary>
        /// 機種(Phantom)の有無を指定する値を取得、設定します。
        /// true:有 false:無
        /// </summary>
        public bool DeviceType { get; set; }

        /// <summary>
        /// イベント点の有無を指定する値を取得、設定します。
        /// true:有 false:無
        /// </summary>
        public bool EventMark { get; set; }

        /// <summary>
        /// T0点の有無を指定する値を取得、設定します。
        /// true:有 false:無
        /// </summary>
        public bool T0Mark { get; set; }

        /// <summary>
        /// IRIGロック中ステータスの有無を指定する値を取得、設定します。
        /// true:有 false:無
        /// </summary>
        public bool IrigLock { get; set; }

        /// <summary>
        /// Event2の有無を指定する値を取得、設定します。
        /// true:有 false:無
        /// </summary>
        public bool Event2 { get; set; }

        /// <summary>
        /// NameのタイトルをNameTitleに設定した文字列に置き換える場合に、 置き換える文字列を指定する値を取得、設定します。
        /// </summary>
        public string NameTitleString { get; set; }

        /// <summary>
        /// 任意の文字を入力する場合の任意の文字列を指定する値を取得、設定します。
        /// </summary>
        public string NameString { get; set; }

        /// <summary>
        /// NMC_FC_SI_CUSTOM_CONTENTにこのオブジェクトの値を設定して返します。
        /// </summary>
        internal NMC_FC_SI_CUSTOM_CONTENT ToNative()
        {
            // Each of the 15 flags becomes 1 or 0 for the native int fields. The order follows the
            // properties but assignment is by name.
            return new NMC_FC_SI_CUSTOM_CONTENT()
            {
                ID = ID == true ? 1 : 0,
                SceneNumber = SceneNumber == true ? 1 : 0,
                TriggerTimingSetting = TriggerTimingSetting == true ? 1 : 0,
                TriggerTime = TriggerTime == true ? 1 : 0,
                Frame = Frame == true ? 1 : 0,
                NameTitle = NameTitle == true ? 1 : 0,
                Name = Name == true ? 1 : 0,
                CID = CID == true ? 1 : 0,
                FrameRate = FrameRate == true ? 1 : 0,
                Shutter = Shutter == true ? 1 : 0,
                DeviceType = DeviceType == true ? 1 : 0,
                EventMark = EventMark == true ? 1 : 0,
                T0Mark = T0Mark == true ? 1 : 0,
                IrigLock = IrigLock == true ? 1 : 0,
                Event2 = Event2 == true ? 1 : 0,
                szNameTitle = NameTitleString,
                szName = NameString,
            };
        }
    }
}
