using pelvevo.NMCLib.Native;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// Static facade over the native camera-control library. Every method returns the native result
    /// code unchanged, and out values are null, zero or false whenever that code reports failure.
    /// </summary>
    public static class NMCLibWrapper
    {
        /// <summary>
        /// Keeps each registered notification delegate reachable, keyed by device handle. Native
        /// code holds only a function pointer, so without this reference the garbage collector
        /// could reclaim the delegate while the library can still call it. Entries are removed only
        /// by SetOnNotification with a null callback, by DestroyDeviceHandle or by Terminate.
        /// </summary>
        private static readonly ConcurrentDictionary<IntPtr, NotificationCallback> notificationCallbackCollection = new ConcurrentDictionary<IntPtr, NotificationCallback>();

        #region Library Info

        public static NMC_RESULT GetVersion(out Version version)
        {
            // The four native components map in order onto major, minor, build and revision of
            // System.Version.
            var result = NativeMethods.NMC_GetVersion(out var nmMajor, out var nmMinor, out var nmBugFix, out var nmBuild);
            // On failure the version is null rather than a Version built from uninitialized out
            // values.
            version = result.Fail() ? null : new Version(nmMajor, nmMinor, nmBugFix, nmBuild);

            return result;
        }

        #endregion

        #region Library Initialize

        /// <summary>
        /// Call before using as first instruction.<br/>
        /// Performs initialize for numerical manager device library.
        /// </summary>
        /// <returns>Return code of int type. Refer to NMC_RESULT_CODES for details of the return code.</returns>
        public static NMC_RESULT Initialize()
        {
            return NativeMethods.NMC_Initialize();
        }

        /// <summary>
        /// Call after using as last instruction.<br/>
        /// Performs terminate for numerical manager device library.
        /// </summary>
        /// <returns>Return code of int type. Refer to NMC_RESULT_CODES for details of the return code.</returns>
        public static NMC_RESULT Terminate()
        {
            // The library is shut down first. The stored delegates are dropped only after that
            // call succeeds, because until then native code may still invoke them.
            var result = NativeMethods.NMC_Terminate();

            // dispose all stored notification callback class instances.
            if (result.Succeed())
                notificationCallbackCollection.Clear();

            return result;
        }
        #endregion

        public static NMC_RESULT GetLastError(out ErrorDetail detail)
        {
            // The out value is wrapped into an ErrorDetail whatever result the native call
            // returns.
            var nativePayload = new NMC_ERROR_DETAIL();
            var result = NativeMethods.NMC_GetLastError(out nativePayload);
            detail = new ErrorDetail(nativePayload);

            return result;
        }

        public static NMC_RESULT ClearLastError()
        {
            return NativeMethods.NMC_ClearLastError();
        }

        #region Device Information

        /// <summary>
        /// This API can get device information of the devices that can be connected via parameter.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="dwFlags"></param>
        /// <param name="deviceInfoList"></param>
        /// <returns></returns>
        public static NMC_RESULT EnumDevices(NMC_FLAGS dwFlags, out IEnumerable<DeviceInfo> deviceInfoList)
        {
            // Starts with room for 16 entries. If more devices exist, the native call reports the
            // real count in len, and the loop retries with an array of exactly that size.
            var nativeDeviceInfoList = new NMC_DEVICEINFO[16];
            // Loops until the buffer was large enough. Each pass makes a new native call, so the
            // device count can change between passes and the loop simply adapts to the latest
            // count.
            while (true)
            {
                var len = 0;
                var result = NMC_RESULT.S_OK;
                unsafe
                {
                    // Pins the managed array so the native side can write directly into it for the
                    // duration of the call. The pointer must not be used outside this block.
                    fixed (NMC_DEVICEINFO* nativeDeviceInfoArrayPointer = nativeDeviceInfoList)
                    {
                        result = NativeMethods.NMC_EnumDevices(dwFlags, nativeDeviceInfoList.Length, nativeDeviceInfoArrayPointer, out len);
                    }
                }

                if (result.Fail())
                {
                    deviceInfoList = null;
                    return result;
                }

                // len at or below the capacity means every entry fit. For example, 20 devices
                // against 16 slots gives len 20, so a 20-slot array is allocated and the
                // enumeration is repeated.
                if (len <= nativeDeviceInfoList.Length) // 실제 랭스가 NMC_DEVICEINFO[]의 길이보다 길면 다시 뽑아와야함.
                {
                    // Only the first len slots hold data from the native call; the rest are
                    // default values. The projection is lazy and runs over this array each time
                    // the result is enumerated.
                    deviceInfoList = nativeDeviceInfoList
                        .Take(len)
                        .Select(x => new DeviceInfo(x));
                    return result;
                }
                // Sized to exactly the reported count. If the count grows again before the next
                // call, the loop simply repeats.
                nativeDeviceInfoList = new NMC_DEVICEINFO[len];
            }
        }

        /// <summary>
        /// This API can create the handle that identified the device specified by parameter.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="deviceHandle"></param>
        /// <returns></returns>
        public static NMC_RESULT CreateDeviceHandle(DeviceInfo deviceInfo, out IntPtr deviceHandle)
        {
            // A null deviceInfo sends a default-initialized structure to the native call instead
            // of failing in managed code.
            var nativeDeviceInfo = deviceInfo?.NativeDeviceInfo ?? new NMC_DEVICEINFO();

            var result = NativeMethods.NMC_CreateDeviceHandle(ref nativeDeviceInfo, out deviceHandle);
            // On failure the handle is forced to zero, so callers never keep a handle value the
            // library did not create.
            deviceHandle = result.Fail() ? IntPtr.Zero : deviceHandle;
            return result;
        }

        /// <summary>
        /// This API can disposes the device handle and releases the resources used by device handle.<br/>
        /// If the device has been connected, the device will be disconnected.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <returns></returns>
        public static NMC_RESULT DestroyDeviceHandle(IntPtr deviceHandle)
        {
            // The callback entry is dropped only if native destruction succeeded. After a failed
            // destroy the handle may still fire notifications, so its delegate has to stay alive.
            var result = NativeMethods.NMC_DestroyDeviceHandle(deviceHandle);
            // dispose notification callback if registered.
            if (result.Succeed())
                notificationCallbackCollection.TryRemove(deviceHandle, out var _);

            return result;
        }

        /// <summary>
        /// This API can get device information of the device identified by device handle.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        public static NMC_RESULT GetDeviceInformation(IntPtr deviceHandle, out DeviceInfo deviceInfo)
        {
            var nativeDeviceInfo = new NMC_DEVICEINFO();
            var result = NativeMethods.NMC_GetDeviceInformation(deviceHandle, out nativeDeviceInfo);
            deviceInfo = result.Fail() ? null : new DeviceInfo(nativeDeviceInfo);

            return result;
        }
        #endregion


        #region Error

        /// <summary>
        /// This API can get error information about occurred error related to the device.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="detail"></param>
        /// <returns></returns>
        public static NMC_RESULT GetDeviceError(IntPtr deviceHandle, out ErrorDetail detail)
        {
            // Starts at zero so the finally block can tell whether the native call handed back a
            // buffer that must be released.
            var errorDetailBuffer = IntPtr.Zero;
            try
            {
                var result = NativeMethods.NMC_GetDeviceError(deviceHandle, out errorDetailBuffer);
                // The detail is copied into managed objects here, before the finally block returns
                // the native buffer.
                detail = result.Fail() ? null : Helper.ReadNativeErrorDetail(errorDetailBuffer);
                return result;
            }
            finally
            {
                // The buffer goes back through the same device handle that produced it. This runs
                // on every exit path, including a failed call that still returned a buffer.
                if (errorDetailBuffer != IntPtr.Zero)
                    NativeMethods.NMC_ReleaseDeviceError(deviceHandle, errorDetailBuffer);
            }
        }

        /// <summary>
        /// This API can clear error occurred related to the device.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <returns></returns>
        public static NMC_RESULT ClearDeviceError(IntPtr deviceHandle)
        {
            return NativeMethods.NMC_ClearDeviceError(deviceHandle);
        }
        /// <summary>
        /// This API can get warning information about occurred warning related to the device.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="detail"></param>
        /// <returns></returns>
        public static NMC_RESULT GetDeviceWarning(IntPtr deviceHandle, out WarningDetail detail)
        {
            // Starts at zero so the finally block releases only a buffer the native call actually
            // produced.
            var warningDetailBuffer = global::System.IntPtr.Zero;
            try
            {
                var result = NativeMethods.NMC_GetDeviceWarning(deviceHandle, out warningDetailBuffer);
                // The warning is copied out before the buffer is released below.
                detail = result.Fail() ? null : Helper.ReadNativeWarningDetail(warningDetailBuffer);
                return result;
            }
            finally
            {
                // Released through the device-warning release call that matches
                // NMC_GetDeviceWarning. Other release functions must not be mixed in here.
                if (warningDetailBuffer != IntPtr.Zero)
                    NativeMethods.NMC_ReleaseDeviceWarning(deviceHandle, warningDetailBuffer);
            }
        }

        /// <summary>
        /// This API can clear warning occurred related to the device.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <returns></returns>
        public static NMC_RESULT ClearDeviceWarning(IntPtr deviceHandle)
        {
            return NativeMethods.NMC_ClearDeviceWarning(deviceHandle);
        }

        /// <summary>
        /// This API can get error information about occurred error related to constraints of numerical manager device library.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="detail"></param>
        /// <returns></returns>
        public static NMC_RESULT GetLibraryError(IntPtr deviceHandle, out ErrorDetail detail)
        {
            // Starts at zero so the finally block releases only a buffer the native call actually
            // produced.
            var errorDetailBuffer = global::System.IntPtr.Zero;
            try
            {
                var result = NativeMethods.NMC_GetLibraryError(deviceHandle, out errorDetailBuffer);
                // The library error is copied out before the buffer is released below.
                detail = result.Fail() ? null : Helper.ReadNativeErrorDetail(errorDetailBuffer);
                return result;
            }
            finally
            {
                // Released with the library-error release call that matches NMC_GetLibraryError.
                // The device-error release does not pair with it.
                if (errorDetailBuffer != IntPtr.Zero)
                    NativeMethods.NMC_ReleaseLibraryError(deviceHandle, errorDetailBuffer);
            }
        }
        /// <summary>
        /// This API can clear library error occurred related to the device.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle">Handle of the device.</param>
        /// <returns>Return code of int type. Refer to NMC_RESULT_CODES for details of the return code.</returns>
        public static NMC_RESULT ClearLibraryError(IntPtr deviceHandle)
        {
            return NativeMethods.NMC_ClearLibraryError(deviceHandle);
        }
        #endregion

        #region Connect
        /// <summary>
        /// Establish connection to the device specified by device handle.<br/>
        /// If you want to print log, you have to enable log flag.<br/>
        /// wrapper API.
        /// </summary>
        /// <param name="deviceHandle">Device handle that identified device.</param>
        /// <param name="connectFlags">The flag for the connection.</param>
        /// <param name="logDirectoryPath">Directory path where the log file will be stored.</param>
        /// <returns>Return code of int type. Refer to NMC_RESULT_CODES for details of the return code.</returns>
        public static NMC_RESULT Connect(IntPtr deviceHandle, NMC_FLAGS connectFlags, string logDirectoryPath = null)
        {
            // A null log directory is passed straight through to the native call.
            return NativeMethods.NMC_Connect(deviceHandle, connectFlags, logDirectoryPath);
        }

        /// <summary>
        /// Close connection to the device specified by device handle.<br/>
        /// When called, if resource allocated to the device has not been released yet, then resource release is handled together, and the connected modules exit from memory.<br/>
        /// wrapper API.
        /// </summary>
        /// <param name="deviceHandle">Device handle that identified device.</param>
        /// <param name="waitDisconnected">When this argument is false and succeeded to change of device status, disconnection request is returned immediately.</param>
        /// <returns></returns>
        public static NMC_RESULT Disconnect(IntPtr deviceHandle, bool waitDisconnected)
        {
            // The native call takes an int flag, not a bool. 1 means wait for disconnection and 0
            // means return after the request.
            int waitSyncParamStarted = waitDisconnected ? 1 : 0;
            return NativeMethods.NMC_Disconnect(deviceHandle, waitSyncParamStarted);
        }
        /// <summary>
        /// This API can get connect status of the device specified by device handle.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="isConnected"></param>
        /// <returns></returns>
        public static NMC_RESULT GetConnectStatus(IntPtr deviceHandle, out bool isConnected)
        {
            // The native status is an int; any nonzero value counts as connected.
            var result = NativeMethods.NMC_GetConnectStatus(deviceHandle, out var connectStatus);

            // A failed call reports not connected, whatever the out value holds.
            isConnected = result.Succeed() && connectStatus != 0;
            return result;
        }
        #endregion

        #region Sync Param
        /// <summary>
        /// Get the values to the device specified by device handle.<br/>
        /// If you want to receive the device status, you have to enable device status flag.<br/>
        /// wrapper API.
        /// </summary>
        /// <param name="deviceHandle">Device handle that identified device</param>
        /// <param name="waitSyncParamStarted">When this argument is false, do not wait a SYNC_PARAM_STARTED notification, and reuturn value that succeeded to Start request.</param>
        /// <returns></returns>
        public static NMC_RESULT StartSyncParam(IntPtr deviceHandle, bool waitSyncParamStarted)
        {
            // The native call takes an int flag. 1 waits for the SYNC_PARAM_STARTED notification
            // and 0 returns once the start request succeeds.
            int _waitSyncParamStarted = waitSyncParamStarted ? 1 : 0;
            return NativeMethods.NMC_StartSyncParam(deviceHandle, _waitSyncParamStarted);
        }
        /// <summary>
        /// This API can get synchronization status of parameter.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="isStarted"></param>
        /// <returns></returns>
        public static NMC_RESULT GetSyncParamStatus(IntPtr deviceHandle, out bool isStarted)
        {
            var result = NativeMethods.NMC_GetSyncParamStatus(deviceHandle, out var _isStarted);

            // A failed call reports not started.
            isStarted = result.Succeed() && _isStarted != 0;
            return result;
        }
        #endregion

        #region Live Image
        /// <summary>
        /// This API can Start Live Image capture.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle">Device handle that identified device</param>
        /// <param name="pollingIntervalInMillSeconds">Polling time(msec)<br/>The time needed to get live capture.</param>
        /// <returns></returns>
        public static NMC_RESULT StartLive(IntPtr deviceHandle, int pollingIntervalInMillSeconds = 100)
        {
            // The default polling interval is 100 ms and is passed through unchecked.
            return NativeMethods.NMC_StartLive(deviceHandle, pollingIntervalInMillSeconds);
        }

        /// <summary>
        /// This API can Stop Live Image capture.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <returns></returns>
        public static NMC_RESULT StopLive(IntPtr deviceHandle)
        {
            return NativeMethods.NMC_StopLive(deviceHandle);
        }

        /// <summary>
        /// This API can get live capture status about the device specified by device handle.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="isLiveStarted"></param>
        /// <returns></returns>
        public static NMC_RESULT GetLiveStatus(IntPtr deviceHandle, out bool isLiveStarted)
        {
            var result = NativeMethods.NMC_GetLiveStatus(deviceHandle, out var _isLiveStarted);
            isLiveStarted = _isLiveStarted != 0;
            return result;
        }

        /// <summary>
        /// This API can get max length of live image buffer.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static NMC_RESULT GetLiveImageMaxLength(IntPtr deviceHandle, int headNo, NMC_FRAME_FORMAT format, out int length)
        {
            // The length depends on head number and frame format, so query it again whenever
            // either one changes.
            return NativeMethods.NMC_GetLiveImageMaxLength(deviceHandle, headNo, format, out length);
        }

        /// <summary>
        /// This API can get live image (jpeg, RGB or YUV) from the device with Live Start.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="headNo"></param>
        /// <param name="forceGet"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static NMC_RESULT GetLiveImage(IntPtr deviceHandle, int headNo, bool forceGet, NMC_FRAME_FORMAT format, ref LiveImage image)
        {
            // Copies one live frame out of a native buffer. When the caller's image has the same
            // width, height and pixel depth, its byte array is reused; otherwise a new LiveImage
            // replaces it.
            NMC_RESULT result;
            var liveBuffer = IntPtr.Zero;
            var _forceGet = forceGet ? 1 : 0;
            try
            {
                result = NativeMethods.NMC_GetLiveImage(deviceHandle, headNo, _forceGet, format, out liveBuffer);
                // A successful call with no buffer also yields a null image, because there is no
                // frame to copy.
                if (result.Fail() || liveBuffer == IntPtr.Zero)
                {
                    image = null;
                    return result;
                }

                var nativeLiveImage = new NMC_LIVE();
                unsafe
                {
                    // Copies the header structure byte for byte out of native memory. Frame.Buffer
                    // is still a native pointer into memory owned by liveBuffer, so it stays valid
                    // only until the release in the finally block.
                    NativeMethods.CopyMemory(&nativeLiveImage, liveBuffer, (nuint)sizeof(NMC_LIVE));
                }

                var info = Helper.ReadNativeString(nativeLiveImage.LiveInfo);
                // Row length in bytes, rounded up to a multiple of 4. For example, width 641 at 24
                // bits gives 1923 bytes, and (1923 + 3) & ~3 = 1924; width 640 at 24 bits gives
                // exactly 1920.
                var stride = ((nativeLiveImage.Frame.Width * nativeLiveImage.Frame.PixelBits / 8) + 3) & ~3; // dword align
                // Reuse needs width, height and pixel depth to all match. Format and stride are
                // not compared, so a reused image keeps the values it was created with.
                if (image != null
                    && image.Width == nativeLiveImage.Frame.Width
                    && image.Height == nativeLiveImage.Frame.Height
                    && image.PixelBits == nativeLiveImage.Frame.PixelBits)
                {
                    image.LiveInfo = info;
                }
                else
                {
                    // The array is sized from the native BufferSize, not from stride times height,
                    // so the copy below always fits an array allocated here.
                    var buffer = new Byte[nativeLiveImage.Frame.BufferSize];
                    image = new LiveImage(info, nativeLiveImage.Frame.Format, nativeLiveImage.Frame.Width, nativeLiveImage.Frame.Height, nativeLiveImage.Frame.PixelBits, stride, buffer);
                }
                // Pixel data must be copied before the finally block releases liveBuffer, because
                // the source pointer lives inside that buffer. A reused image must hold at least
                // BufferSize bytes.
                Marshal.Copy(nativeLiveImage.Frame.Buffer, image.Buffer, 0, nativeLiveImage.Frame.BufferSize);
            }
            finally
            {
                // Released with the same device and head number it was fetched with, on every path
                // that obtained a buffer.
                if (liveBuffer != IntPtr.Zero)
                    NativeMethods.NMC_ReleaseLiveImage(deviceHandle, headNo, liveBuffer);
            }
            return result;
        }
        #endregion

        #region Mode
        /// <summary>
        /// This API can get current mode about the device specified by device handle.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static NMC_RESULT GetMode(IntPtr deviceHandle, out NMC_MODE mode)
        {
            return NativeMethods.NMC_GetMode(deviceHandle, out mode);
        }

        /// <summary>
        /// Change mode of the device specified by device handle to ‘STOP'.<br/>
        /// If you don't want to wait until change mode, please send 'false' to the waitModeChanged argument.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="waitModeChanged"></param>
        /// <returns></returns>
        public static NMC_RESULT Stop(IntPtr deviceHandle, bool waitModeChanged)
        {
            // Converts the bool to the int flag the native call takes (1 = wait for the mode
            // change).
            int _waitModeChanged = waitModeChanged ? 1 : 0;
            return NativeMethods.NMC_Stop(deviceHandle, _waitModeChanged);
        }

        /// <summary>
        /// Change mode of the device specified by device handle to 'VIEW'.<br/>
        /// If you don't want to wait until change mode, please send 'false' to the waitModeChanged argument.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="waitModeChanged"></param>
        /// <returns></returns>
        public static NMC_RESULT View(IntPtr deviceHandle, bool waitModeChanged)
        {
            // Converts the bool to the int flag the native call takes (1 = wait for the mode
            // change).
            int _waitModeChanged = waitModeChanged ? 1 : 0;
            return NativeMethods.NMC_View(deviceHandle, _waitModeChanged);
        }

        /// <summary>
        /// Change mode of the device specified by device handle to 'ARM'.<br/>
        /// If you don't want to wait until change mode, please send 'false' to the waitModeChanged argument.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="waitModeChanged"></param>
        /// <returns></returns>
        public static NMC_RESULT Arm(IntPtr deviceHandle, bool waitModeChanged)
        {
            // Converts the bool to the int flag the native call takes (1 = wait for the mode
            // change).
            int _waitModeChanged = waitModeChanged ? 1 : 0;
            return NativeMethods.NMC_Arm(deviceHandle, _waitModeChanged);
        }

        /// <summary>
        /// Change mode of the device specified by device handle to 'REC'.<br/>
        /// If you don't want to wait until change mode, please send 'false' to the waitModeChanged argument.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="waitModeChanged"></param>
        /// <returns></returns>
        public static NMC_RESULT Rec(IntPtr deviceHandle, bool waitModeChanged)
        {
            // Converts the bool to the int flag the native call takes (1 = wait for the mode
            // change).
            int _waitModeChanged = waitModeChanged ? 1 : 0;
            return NativeMethods.NMC_Rec(deviceHandle, _waitModeChanged);
        }

        /// <summary>
        /// Change mode of the device specified by device handle to 'PAUSE'.<br/>
        /// If you don't want to wait until change mode, please send 'false' to the waitModeChanged argument.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="waitModeChanged"></param>
        /// <returns></returns>
        public static NMC_RESULT Pause(IntPtr deviceHandle, bool waitModeChanged)
        {
            // Converts the bool to the int flag the native call takes (1 = wait for the mode
            // change).
            int _waitModeChanged = waitModeChanged ? 1 : 0;
            return NativeMethods.NMC_Pause(deviceHandle, _waitModeChanged);
        }

        /// <summary>
        /// Change mode of the device specified by device handle to 'PLAY'.<br/>
        /// If you don't want to wait until change mode, please send 'false' to the waitModeChanged argument.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="waitModeChanged"></param>
        /// <returns></returns>
        public static NMC_RESULT Play(IntPtr deviceHandle, bool waitModeChanged)
        {
            // Converts the bool to the int flag the native call takes (1 = wait for the mode
            // change).
            int _waitModeChanged = waitModeChanged ? 1 : 0;
            return NativeMethods.NMC_Play(deviceHandle, _waitModeChanged);
        }

        /// <summary>
        /// Change mode of the device specified by device handle to 'Low Speed Play'.<br/>
        /// If you don't want to wait until change mode, please send 'false' to the waitModeChanged argument.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="waitModeChanged"></param>
        /// <returns></returns>
        public static NMC_RESULT LPlay(IntPtr deviceHandle, bool waitModeChanged)
        {
            // Converts the bool to the int flag the native call takes (1 = wait for the mode
            // change).
            int _waitModeChanged = waitModeChanged ? 1 : 0;
            return NativeMethods.NMC_LPlay(deviceHandle, _waitModeChanged);
        }

        #endregion

        #region Parameters
        /// <summary>
        /// This API can inquire the value corresponding to the inquiry parameter.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="headNo"></param>
        /// <param name="paramId"></param>
        /// <param name="args"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static NMC_RESULT InquiryParam(IntPtr deviceHandle, int headNo, NMC_PARAMID paramId, string args, out string value)
        {
            var result = NativeMethods.NMC_InquiryParam(deviceHandle, headNo, paramId, args, out var jsonPointer);
            // The native string is copied and its buffer is released in a single step. On failure
            // the pointer is not read.
            value = result.Fail() ? null : Helper.ReadNativeString(jsonPointer, releaseAfterCopy: true);
            return result;
        }

        /// <summary>
        /// This API can get the value corresponding to the set parameter.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="headNo"></param>
        /// <param name="paramId"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static NMC_RESULT GetParam(IntPtr deviceHandle, int headNo, NMC_PARAMID paramId, out string value)
        {
            var result = NativeMethods.NMC_GetParam(deviceHandle, headNo, paramId, out var jsonPointer);
            // The native string is copied and its buffer is released in a single step. On failure
            // the pointer is not read.
            value = result.Fail() ? null : Helper.ReadNativeString(jsonPointer, releaseAfterCopy: true);
            return result;
        }

        /// <summary>
        /// This API can set the value corresponding to the set parameter.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="headNo"></param>
        /// <param name="paramId"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static NMC_RESULT SetParam(IntPtr deviceHandle, int headNo, NMC_PARAMID paramId, string value)
        {
            return NativeMethods.NMC_SetParam(deviceHandle, headNo, paramId, value);
        }
        #endregion

        #region Download
        /// <summary>
        /// This API can initiate download request of MCFF memory blocks in memory of the device specified by device handle to the directory specified by parameter.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="headNo"></param>
        /// <param name="directoryPath"></param>
        /// <param name="baseName"></param>
        /// <returns></returns>
        public static NMC_RESULT StartMcffDownload(IntPtr deviceHandle, int headNo, string directoryPath, string baseName)
        {
            return NativeMethods.NMC_StartMcffDownload(deviceHandle, headNo, directoryPath, baseName);
        }

        /// <summary>
        /// This API can initiate download request of FC memory blocks in memory of the device specified by device handle to the directory specified by parameter.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="headNo"></param>
        /// <param name="directoryPath"></param>
        /// <param name="baseName"></param>
        /// <returns></returns>
        public static NMC_RESULT StartFcDownload(IntPtr deviceHandle, int headNo, string directoryPath, string baseName)
        {
            return NativeMethods.NMC_StartFcDownload(deviceHandle, headNo, directoryPath, baseName);
        }

        /// <summary>
        /// This API can initiate multiple FCs download request of memory blocks in memory of the device specified by device handle to the directory specified by parameter.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="headNo"></param>
        /// <param name="common"></param>
        /// <param name="configList"></param>
        /// <returns></returns>
        public static NMC_RESULT StartMultiFcDownload(IntPtr deviceHandle, int headNo, FcCommon common, IEnumerable<FcConfig> configList)
        {
            // Every managed setting is converted to its native structure before the call, so the
            // native side sees one contiguous array of configs.
            var nativeCommon = common.ToNative();
            // configList is enumerated once here and again for each element below. It must yield
            // the same items in the same order each time, or the count and contents will disagree.
            var configCount = configList.Count();
            var nativeConfigs = new NMC_FC_CONFIG[configCount];
            for (var i = 0; i < configCount; i++)
            {
                nativeConfigs[i] = configList.ElementAt(i).ToNative();
            }

            return NativeMethods.NMC_StartMultiFcDownload(deviceHandle, headNo, nativeCommon, configCount, nativeConfigs);
        }

        /// <summary>
        /// This API can pause (or abort) downloading status of the device specified by device handle.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="headNo"></param>
        /// <param name="waitAborted"></param>
        /// <returns></returns>
        public static NMC_RESULT AbortDownload(IntPtr deviceHandle, int headNo, bool waitAborted)
        {
            // Converts the bool to the int flag the native call takes (1 = wait until the download
            // is aborted).
            int _waitAborted = waitAborted ? 1 : 0;
            return NativeMethods.NMC_AbortDownload(deviceHandle, headNo, _waitAborted);
        }

        /// <summary>
        /// This API can get progress of download about the device specified by device handle.<br/>
        /// If you want to receive the device status, you have to enable device status flag.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        public static NMC_RESULT GetDownloadProgress(IntPtr deviceHandle, out DownloadProgress progress)
        {
            var result = NativeMethods.NMC_GetDownloadProgress(deviceHandle, out var nativeProgress);
            // On failure progress is null rather than a wrapper around uninitialized data.
            progress = result.Fail() ? null : new DownloadProgress(nativeProgress);
            return result;
        }

        /// <summary>
        /// This API can get expected download interface about the device specified by device handle.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="downloadInterface"></param>
        /// <returns></returns>
        public static NMC_RESULT GetDownloadInterface(IntPtr deviceHandle, out NMC_DOWNLOAD_INTERFACE downloadInterface)
        {
            return NativeMethods.NMC_GetDownloadInterface(deviceHandle, out downloadInterface);
        }

        /// <summary>
        /// This API can set expected download interface about the device specified by device handle.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="downloadInterface"></param>
        /// <returns></returns>
        public static NMC_RESULT SetDownloadInterface(IntPtr deviceHandle, NMC_DOWNLOAD_INTERFACE downloadInterface)
        {
            return NativeMethods.NMC_SetDownloadInterface(deviceHandle, downloadInterface);
        }


        #endregion
        #region Fc Setting

        /// <summary>
        /// wrapper API.<br/>
        /// Get Conversion method for file conversion to Hi speed depending on the model and frame rate in FC download (like JPEG and AVI).
        /// </summary>
        /// <param name="deviceHandle">Handle of a device.</param>
        /// <param name="method">Use out modifier to Conversion method to get the result.</param>
        /// <returns></returns>
        public static NMC_RESULT GetFcConversionMethod(IntPtr deviceHandle, out NMC_FC_CONVERSION_METHOD method)
        {
            return NativeMethods.NMC_GetFcConversionMethod(deviceHandle, out method);
        }

        /// <summary>
        /// wrapper API.<br/>
        /// Set Conversion method for file conversion to Hi speed depending on the model and frame rate in FC download (like JPEG and AVI).
        /// </summary>
        /// <param name="deviceHandle">Handle of a device.</param>
        /// <param name="method"> Parameter which determines conversion method</param>
        /// <returns></returns>
        public static NMC_RESULT SetFcConversionMethod(IntPtr deviceHandle, NMC_FC_CONVERSION_METHOD method)
        {
            return NativeMethods.NMC_SetFcConversionMethod(deviceHandle, method);
        }

        /// <summary>
        /// wrapper API<br/>
        /// Get the output file format is either JPEG or AVI in FC download.
        /// </summary>
        /// <param name="deviceHandle">Handle of a device.</param>
        /// <param name="format">Use out modifier to Conversion method to get the result.</param>
        /// <returns></returns>
        public static NMC_RESULT GetFcFileFormat(IntPtr deviceHandle, out NMC_FC_FILE_FORMAT format)
        {
            return NativeMethods.NMC_GetFcFileFormat(deviceHandle, out format);
        }

        /// <summary>
        /// wrapper API.<br/>
        /// Set the output file format is either JPEG or AVI in FC download.
        /// </summary>
        /// <param name="deviceHandle">Handle of a device.</param>
        /// <param name="format">Parameter which determines file format.</param>
        /// <returns></returns>
        public static NMC_RESULT SetFcFileFormat(IntPtr deviceHandle, NMC_FC_FILE_FORMAT format)
        {
            return NativeMethods.NMC_SetFcFileFormat(deviceHandle, format);
        }

        /// <summary>
        /// wrapper API.<br/>
        /// Get Fractional frame rate if the file format is AVI in FC download.
        /// </summary>
        /// <param name="deviceHandle">Handle of a device.</param>
        /// <param name="numerator">Use out modifier to get result about parameter value.<br/>Parameter which determines frame rate percentage</param>
        /// <param name="denominator">Parameter which determines frame rate percentage</param>
        /// <returns></returns>
        public static NMC_RESULT GetFcAviFps(IntPtr deviceHandle, out int numerator, out int denominator)
        {
            return NativeMethods.NMC_GetFcAviFps(deviceHandle, out numerator, out denominator);
        }

        /// <summary>
        /// wrapper API.<br/>
        /// Set Fractional frame rate if the file format is AVI in FC download.
        /// </summary>
        /// <param name="deviceHandle">Handle of a device.</param>
        /// <param name="numerator">Parameter which determines frame rate percentage</param>
        /// <param name="denominator">Parameter which determines frame rate percentage</param>
        /// <returns></returns>
        public static NMC_RESULT SetFcAviFps(IntPtr deviceHandle, int numerator, int denominator)
        {
            return NativeMethods.NMC_SetFcAviFps(deviceHandle, numerator, denominator);
        }

        /// <summary>
        /// wrapper API.<br/>
        /// Get  superimpose image content selection in FC download.
        /// </summary>
        /// <param name="deviceHandle">Handle of a device.</param>
        /// <param name="content">Use out modifier to get About content.</param>
        /// <returns></returns>
        public static NMC_RESULT GetFcSiContentSelection(IntPtr deviceHandle, out NMC_FC_SI_CONTENT content)
        {
            return NativeMethods.NMC_GetFcSiContentSelection(deviceHandle, out content);
        }

        /// <summary>
        /// wrapper API.<br/>
        /// Set  superimpose image content selection in FC download.
        /// </summary>
        /// <param name="deviceHandle">Handle of a device.</param>
        /// <param name="content">parameter which determines content</param>
        /// <returns></returns>
        public static NMC_RESULT SetFcSiContentSelection(IntPtr deviceHandle, NMC_FC_SI_CONTENT content)
        {
            return NativeMethods.NMC_SetFcSiContentSelection(deviceHandle, content);
        }

        /// <summary>
        /// wrapper API.<br/>
        /// Gets superimpose image font size in FC download
        /// </summary>
        /// <param name="deviceHandle">Handle of a device</param>
        /// <param name="fontSize">Use out modifier to get About font size.</param>
        /// <returns></returns>
        public static NMC_RESULT GetFcSiFontSize(IntPtr deviceHandle, out NMC_FC_SI_FONT_SIZE fontSize)
        {
            return NativeMethods.NMC_GetFcSiFontSize(deviceHandle, out fontSize);
        }

        /// <summary>
        /// wrapper API.<br/>
        /// Sets superimpose image font size in FC download.
        /// </summary>
        /// <param name="deviceHandle">Handle of a device</param>
        /// <param name="fontSize">Parameter which determines font size</param>
        /// <returns></returns>
        public static NMC_RESULT SetFcSiFontSize(IntPtr deviceHandle, NMC_FC_SI_FONT_SIZE fontSize)
        {
            return NativeMethods.NMC_SetFcSiFontSize(deviceHandle, fontSize);
        }

        /// <summary>
        /// wrapper API.<br/>
        /// Get Display or not display superimpose frame by frame time in FC download.
        /// </summary>
        /// <param name="deviceHandle">Handle of a device</param>
        /// <param name="isEnabled">Use out modifier to get if value is display or not.</param>
        /// <returns></returns>
        public static NMC_RESULT GetFcSiEnableFrameTime(IntPtr deviceHandle, out bool isEnabled)
        {
            // The native side writes an int flag; any nonzero value means enabled.
            var isEnabledRawValue = 0;
            var result = NativeMethods.NMC_GetFcSiEnableFrameTime(deviceHandle, out isEnabledRawValue);

            // A failed call reports disabled.
            isEnabled = result.Succeed() && isEnabledRawValue != 0;

            return result;
        }

        /// <summary>
        /// wrapper API.<br/>
        /// Set Display or not display superimpose frame by frame time in FC download.
        /// </summary>
        /// <param name="deviceHandle">Handle of a device</param>
        /// <param name="isEnabled">Parameter which determines if value is display or not</param>
        /// <returns></returns>
        public static NMC_RESULT SetFcSiEnableFrameTime(IntPtr deviceHandle, bool isEnabled)
        {
            // Converts the bool to the native int flag: 1 is enabled and 0 is disabled.
            var isEnabledRawValue = isEnabled ? 1 : 0;
            return NativeMethods.NMC_SetFcSiEnableFrameTime(deviceHandle, isEnabledRawValue);
        }

        /// <summary>
        /// wrapper API.<br/>
        /// Format of superimpose frame by frame time in FC download.
        /// </summary>
        /// <param name="deviceHandle">Handle of a device</param>
        /// <param name="format">Use out modifier to get About format.</param>
        /// <returns></returns>
        public static NMC_RESULT GetFcSiFrameTimeFormat(IntPtr deviceHandle, out NMC_FC_SI_FRAMETIME_FORMAT format)
        {
            return NativeMethods.NMC_GetFcSiFrameTimeFormat(deviceHandle, out format);
        }
        /// <summary>
        /// wrapper API.<br/>
        /// Set Format of superimpose frame by frame time in FC download.
        /// </summary>
        /// <param name="deviceHandle">Handle of a device</param>
        /// <param name="format">Parameter which determines format</param>
        /// <returns></returns>
        public static NMC_RESULT SetFcSiFrameTimeFormat(IntPtr deviceHandle, NMC_FC_SI_FRAMETIME_FORMAT format)
        {
            return NativeMethods.NMC_SetFcSiFrameTimeFormat(deviceHandle, format);
        }
        #endregion


        #region Notification
        /// <summary>
        /// This API can enable notification event.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="notificationFlags"></param>
        /// <returns></returns>
        /// <remarks>If notificationFlags is set LIVE_UPDATED, 'Status configuration to send periodically' and 'sync parameters' are needed.</remarks>
        public static NMC_RESULT EnableNotification(IntPtr deviceHandle, NMC_FLAGS notificationFlags)
        {
            return NativeMethods.NMC_EnableNotification(deviceHandle, notificationFlags);
        }
        /// <summary>
        /// This API can disable notification event.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="notificationFlags"></param>
        /// <returns></returns>
        public static NMC_RESULT ClearNotification(IntPtr deviceHandle, NMC_FLAGS notificationFlags)
        {
            return NativeMethods.NMC_ClearNotification(deviceHandle, notificationFlags);
        }
        /// <summary>
        /// This API can get about notification & When the event occur in the device specified by device handle, notification information is returned by structure value set to event notification.<br/>
        /// Wrapper API
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="notificationFlags"></param>
        /// <param name="notification"></param>
        /// <returns></returns>
        public static NMC_RESULT GetNotification(IntPtr deviceHandle, NMC_FLAGS notificationFlags, out INotification notification)
        {
            // Starts at zero so the finally block releases only a notification buffer the native
            // call produced.
            var outBufferPointer = IntPtr.Zero;
            try
            {
                var result = NativeMethods.NMC_GetNotification(deviceHandle, notificationFlags, out var nativeType, out outBufferPointer);
                // A successful call that returns no buffer yields a null notification with that
                // successful result.
                if (result.Fail() || outBufferPointer == IntPtr.Zero)
                {
                    notification = null;
                    return result;
                }

                // Each notification type is parsed by its own native function. The parse result
                // replaces the fetch result as the return value.
                switch (nativeType)
                {
                    case NMC_NOTIFICATION_TYPE.DEVICE_ERROR:
                        var parsedDeviceErrorNotification = new NMC_ERROR_DETAIL();
                        result = NativeMethods.NMC_ParseNotificationAsDeviceError(outBufferPointer, out parsedDeviceErrorNotification);
                        notification = result.Fail() ? null : new DeviceErrorNotification(parsedDeviceErrorNotification);
                        return result;
                    case NMC_NOTIFICATION_TYPE.DEVICE_WARNING:
                        var parsedDeviceWarningNotification = new NMC_DEVICE_WARNING_DETAIL();
                        result = NativeMethods.NMC_ParseNotificationAsDeviceWarning(outBufferPointer, out parsedDeviceWarningNotification);
                        notification = result.Fail() ? null : new DeviceWarningNotification(parsedDeviceWarningNotification);
                        return result;
                    case NMC_NOTIFICATION_TYPE.DEVICE_STATUS_CHANGED:
                        result = NativeMethods.NMC_ParseNotificationAsDeviceStatusChanged(outBufferPointer, out var parsedDeviceStatusChangedNotification);
                        notification = result.Fail() ? null : new DeviceStatusChangedNotification(parsedDeviceStatusChangedNotification);
                        return result;
                    case NMC_NOTIFICATION_TYPE.LIBRARY_ERROR:
                        var parsedLibraryErrorNotification = new NMC_ERROR_DETAIL();
                        result = NativeMethods.NMC_ParseNotificationAsLibraryError(outBufferPointer, out parsedLibraryErrorNotification);
                        notification = result.Fail() ? null : new LibraryErrorNotification(parsedLibraryErrorNotification);
                        return result;
                    case NMC_NOTIFICATION_TYPE.CONNECTED:
                        var parsedConnectedNotification = new NMC_ERROR_DETAIL();
                        result = NativeMethods.NMC_ParseNotificationAsConnected(outBufferPointer, out parsedConnectedNotification);
                        notification = result.Fail() ? null : new ConnectedNotification(parsedConnectedNotification);
                        return result;
                    case NMC_NOTIFICATION_TYPE.DISCONNECTED:
                        var parsedDisconnectedNotification = new NMC_ERROR_DETAIL();
                        result = NativeMethods.NMC_ParseNotificationAsDisconnected(outBufferPointer, out parsedDisconnectedNotification);
                        notification = result.Fail() ? null : new DisconnectedNotification(parsedDisconnectedNotification);
                        return result;
                    case NMC_NOTIFICATION_TYPE.SYNC_PARAM_STARTED:
                        var parsedSyncParamStartedNotification = new NMC_ERROR_DETAIL();
                        result = NativeMethods.NMC_ParseNotificationAsSyncParamStarted(outBufferPointer, out parsedSyncParamStartedNotification);
                        notification = result.Fail() ? null : new SyncParamStartedNotification(parsedSyncParamStartedNotification);
                        return result;
                    case NMC_NOTIFICATION_TYPE.PARAMETER_CHANGED:
                        result = NativeMethods.NMC_ParseNotificationAsParameterChanged(outBufferPointer, out var parsedParamId, out var parsedNativeString);
                        // The parameter text is copied into a managed string here, before the
                        // notification buffer is released in the finally block.
                        notification = result.Fail() ? null : new ParameterChangedNotification(parsedParamId, Helper.ReadNativeString(parsedNativeString));
                        return result;
                    case NMC_NOTIFICATION_TYPE.MODE_CHANGED:
                        result = NativeMethods.NMC_ParseNotificationAsModeChanged(outBufferPointer, out var parsedMode);
                        notification = result.Fail() ? null : new ModeChangedNotification(parsedMode);
                        return result;
                    // Arm, record-start and record-end notifications carry no payload, so no parse
                    // call is made and the result is always success.
                    case NMC_NOTIFICATION_TYPE.ARM_STARTED:
                        notification = new ArmStartedNotification();
                        return NMC_RESULT.S_OK;
                    case NMC_NOTIFICATION_TYPE.REC_STARTED:
                        notification = new RecStartedNotification();
                        return NMC_RESULT.S_OK;
                    case NMC_NOTIFICATION_TYPE.REC_ENDED:
                        notification = new RecEndedNotification();
                        return NMC_RESULT.S_OK;
                    case NMC_NOTIFICATION_TYPE.DOWNLOADING:
                        var parsedDownloadProgress = new NMC_DOWNLOAD_PROGRESS();
                        result = NativeMethods.NMC_ParseNotificationAsDownloading(outBufferPointer, out parsedDownloadProgress);
                        notification = result.Fail() ? null : new DownloadingNotification(parsedDownloadProgress);
                        return result;
                    case NMC_NOTIFICATION_TYPE.LIVE_UPDATED:
                        result = NativeMethods.NMC_ParseNotificationAsLiveUpdated(outBufferPointer, out var parsedHeadNo);
                        notification = result.Fail() ? null : new LiveUpdatedNotification(parsedHeadNo);
                        return result;
                    // An unrecognized type yields a null notification and a generic error, even
                    // though the buffer is still released below.
                    default:
                        notification = null;
                        return NMC_RESULT.E_GENERIC_ERROR;
                }
            }
            finally
            {
                // Runs after every return inside the switch, so each parsed value must already be
                // copied into managed objects by then.
                if (outBufferPointer != IntPtr.Zero)
                    NativeMethods.NMC_ReleaseNotification(outBufferPointer);
            }
        }

        /// <summary>
        /// This API can set notification event callback.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="callback"></param>
        /// <param name="userData"></param>
        /// <returns></returns>
        public static NMC_RESULT SetOnNotification(IntPtr deviceHandle,  NotificationCallback callback, IntPtr userData)
        {
            // A null callback sends a zero pointer, which clears the native callback for this
            // handle.
            var callbackPointer = callback is null ? IntPtr.Zero : Marshal.GetFunctionPointerForDelegate(callback);

            var result = NativeMethods.NMC_SetOnNotification(deviceHandle, callbackPointer, userData);
            // The delegate is stored only after the native side accepted its pointer. A failed
            // registration leaves any previous delegate in place.
            if (result.Succeed())
            {
                if (callback is not null)
                {
                    // Replaces any earlier delegate for this handle, so only the current callback
                    // is kept alive.
                    notificationCallbackCollection[deviceHandle] = callback;
                }
                else
                {
                    notificationCallbackCollection.TryRemove(deviceHandle, out var _);
                }
            }

            return result;
        }
        #endregion

        #region FSZ
        /// <summary>
        /// This API can get arrangement and configuration for the device specified by device handle.<br/>
        /// Return value type is list
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="headNo"></param>
        /// <param name="capabilityList"></param>
        /// <returns></returns>
        public static NMC_RESULT GetFszCapability(IntPtr deviceHandle, int headNo, out IEnumerable<FszCapability> capabilityList)
        {
            // Starts with a single slot and grows to the count the native call reports, the same
            // pattern EnumDevices uses.
            var nativeFsz = new NMC_FSZ_CAPABILITY[1];
            while (true)
            {
                var len = 0;
                var result = NMC_RESULT.S_OK;
                unsafe
                {
                    // Pins the array for the native write; the pointer is valid only inside this
                    // block.
                    fixed (NMC_FSZ_CAPABILITY* nativeFszArrayPointer = nativeFsz)
                    {
                        result = NativeMethods.NMC_GetFszCapability(deviceHandle, headNo, nativeFsz.Length, nativeFszArrayPointer, out len);
                    }
                }

                if (result.Fail())
                {
                    capabilityList = null;
                    return result;
                }

                // When len exceeds the capacity, the array is reallocated to exactly len and the
                // query is repeated.
                if (len <= nativeFsz.Length) // 실제 랭스가 NMC_FSZ_CAPABILITY[]의 길이보다 길면 다시 뽑아와야함.
                {
                    // Lazy projection over the first len entries of this array; it runs again each
                    // time it is enumerated.
                    capabilityList = nativeFsz
                        .Take(len)
                        .Select(x => new FszCapability(x));
                    return result;
                }
                nativeFsz = new NMC_FSZ_CAPABILITY[len];
            }
        }
        #endregion

        /// <summary>
        /// This API can get maximum frame rate of the image taken from the device specified by device handle.<br/>
        /// Wrapper API.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="headNo"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="maxFrameRate"></param>
        /// <returns></returns>
        public static NMC_RESULT CalculateMaxFrameRate(IntPtr deviceHandle, int headNo, int width, int height, out int maxFrameRate)
        {
            return NativeMethods.NMC_CalculateMaxFrameRate(deviceHandle, headNo, width, height, out maxFrameRate);
        }

        /// <summary>
        /// Builds a map from each interop structure to its marshaled size in bytes, which can be
        /// compared against the native layouts.
        /// </summary>
        public static Dictionary<string, int> StructureSize()
        {
            var dict = new Dictionary<string, int>();

            Action<object> measureSize = (object o) =>
            {
                // The key is the structure's ToString(), which for these structs is the type name.
                // Measuring the same type twice would throw on the duplicate key.
                dict.Add(o.ToString(), Marshal.SizeOf(o));
            };

            {
                measureSize(new NMC_ERROR_DETAIL());
                measureSize(new NMC_DEVICE_WARNING_DETAIL());

                measureSize(new NMC_DEVICEINFO());

                measureSize(new NMC_FRAME());
                measureSize(new NMC_LIVE());

                measureSize(new NMC_DOWNLOAD_PROGRESS());

                measureSize(new NMC_FSZ_CAPABILITY());


                measureSize(new NMC_FC_COMMON());
                measureSize(new NMC_FC_BLOCK());
                measureSize(new NMC_FC_MEMORY_BLOCKS());
                measureSize(new NMC_FC_FRAME_RESAMPLING());
                measureSize(new NMC_FC_CROPPING());
                measureSize(new NMC_FC_SCALING());
                measureSize(new NMC_FC_ROTATION());
                measureSize(new NMC_FC_CUSTOM_SIZE());
                measureSize(new NMC_FC_TRANSFORM());
                measureSize(new NMC_FC_SI_CUSTOM_CONTENT());
                measureSize(new NMC_FC_SI_COMMENT());
                measureSize(new NMC_FC_SI_IMAGE());
                measureSize(new NMC_FC_SUPERIMPOSE());
                measureSize(new NMC_FC_JPEG());
                measureSize(new NMC_FC_AVI_CUSTOM());
                measureSize(new NMC_FC_AVI());
                measureSize(new NMC_FC_CONVERSION_SETTINGS());
                measureSize(new NMC_FC_PATH_STRINGS());
                measureSize(new NMC_FC_CONFIG());
            }

            return dict;
        }
    }
}
