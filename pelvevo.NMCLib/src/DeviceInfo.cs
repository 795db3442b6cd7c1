/*
 * Read-only managed view of a native device record, exposing the camera ID, device type and
 * connection state, while keeping the raw struct for use inside the library.
 */
using pelvevo.NMCLib.Native;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// デバイス情報
    /// </summary>
    public class DeviceInfo
    {
        internal DeviceInfo(NMC_DEVICEINFO raw)
        {
            CID = raw.CID;
            DeviceType = raw.DeviceType;
            // The native field is an integer flag. Any nonzero value, such as 1 or 2, becomes
            // true; only 0 becomes false.
            IsConnected = raw.IsConnected != 0 ? true : false;
            NativeDeviceInfo = raw;
        }

        /// <summary>
        /// カメラIDを取得します。
        /// </summary>
        public int CID { get; private set; }

        /// <summary>
        /// 接続デバイスの種類を取得します。
        /// </summary>
        public NMC_DEVICE_TYPE DeviceType { get; private set; }

        /// <summary>
        /// デバイスへの接続状態を取得します。
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// Holds the whole raw struct beside the converted properties. Only code inside this
        /// assembly can read it.
        /// </summary>
        internal NMC_DEVICEINFO NativeDeviceInfo { get; private set; }
    }
}
