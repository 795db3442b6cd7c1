/*
 * Declares the P/Invoke entry points of NMCLib.dll, plus three helpers from msvcrt.dll and
 * Kernel32.dll for copying native wide strings and raw memory. Every NMCLib function returns
 * NMC_RESULT, and its outputs come back through out or ref parameters. Most functions take the
 * IntPtr device handle that NMC_CreateDeviceHandle hands out and NMC_DestroyDeviceHandle takes
 * back. Results that the library allocates come back as a bare IntPtr, and for each there is a
 * Release function that takes that same pointer. Int parameters with a b prefix, and int outputs
 * read as flags, are C-style booleans where 0 means false and any other value means true.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace pelvevo.NMCLib.Native
{
    /// <summary>
    /// NMCLib.dll の P/Invoke 宣言
    /// 全関数の戻り値は NMC_RESULT にマッピングする。
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Every NMCLib import below names this one constant, so all of them bind to the same
        /// module, which Windows finds by its normal DLL search on the first call.
        /// </summary>
        private const string DllName = "NMCLib.dll";

        // ======================================================================
        // ライブラリ管理関数
        // ======================================================================

        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetVersion(
            out short pMajor,
            out short pMinor,
            out short pBuild,
            out short pRevision);

        /// <summary>
        /// Takes no arguments and returns only a status code, so the result must be checked.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_Initialize();

        /// <summary>
        /// Like NMC_Initialize, it takes no arguments, and the returned code is the only sign of
        /// failure.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_Terminate();

        // ======================================================================
        // エラー情報取得関数（ライブラリエラー）
        // ======================================================================

        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetLastError(
            out NMC_ERROR_DETAIL pErrorDetail);

        /// <summary>
        /// Takes no handle, so it works on the library-wide error that NMC_GetLastError reads into
        /// an NMC_ERROR_DETAIL struct, not on any device's error.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ClearLastError();

        // ======================================================================
        // デバイス列挙関数
        // ======================================================================

        [DllImport(DllName)]
        public static extern unsafe NMC_RESULT NMC_EnumDevices(
            NMC_FLAGS dwFlags,
            int nMaxDeviceCount,
            NMC_DEVICEINFO* pFoundDevices,
            out int pFoundCount);

        // ======================================================================
        // デバイス管理関数
        // ======================================================================

        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_CreateDeviceHandle(
            ref NMC_DEVICEINFO pInfo,
            out IntPtr phDevice);

        /// <summary>
        /// Takes the IntPtr that NMC_CreateDeviceHandle wrote to phDevice. After this call that
        /// value must not be passed to any other import in this class.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_DestroyDeviceHandle(
            IntPtr hDevice);

        /// <summary>
        /// Fills an NMC_DEVICEINFO, the same struct type that NMC_EnumDevices writes into its
        /// buffer and NMC_CreateDeviceHandle takes by ref.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetDeviceInformation(
            IntPtr hDevice,
            out NMC_DEVICEINFO pInfo);

        // ======================================================================
        // デバイスエラー情報関数
        // ======================================================================

        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetDeviceError(
            IntPtr hDevice,
            out IntPtr ppErrorDetail);

        /// <summary>
        /// Takes the same IntPtr that NMC_GetDeviceError wrote to ppErrorDetail, together with the
        /// device handle it came from.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ReleaseDeviceError(
            IntPtr hDevice,
            IntPtr pErrorDetail);

        /// <summary>
        /// Needs only the device handle, and is separate from the Get/Release pair above, which
        /// reads and frees one detail block.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ClearDeviceError(
            IntPtr hDevice);

        /// <summary>
        /// Works like NMC_GetDeviceError. The warning detail is a native block reached through an
        /// IntPtr and not marshalled into a struct.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetDeviceWarning(
            IntPtr hDevice,
            out IntPtr ppWarningDetail);

        /// <summary>
        /// Takes back the pointer returned by NMC_GetDeviceWarning for the same device handle.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ReleaseDeviceWarning(
            IntPtr hDevice,
            IntPtr pWarningDetail);

        /// <summary>
        /// Takes only the device handle, like NMC_ClearDeviceError.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ClearDeviceWarning(
            IntPtr hDevice);

        /// <summary>
        /// Unlike NMC_GetLastError, this one is scoped to a device handle and returns its detail as
        /// a native pointer, not as a filled struct.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetLibraryError(
            IntPtr hDevice,
            out IntPtr ppErrorDetail);

        /// <summary>
        /// Takes back the pointer returned by NMC_GetLibraryError for the same device handle.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ReleaseLibraryError(
            IntPtr hDevice,
            IntPtr pErrorDetail);

        /// <summary>
        /// Takes only the device handle, like the other Clear functions in this group.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ClearLibraryError(
            IntPtr hDevice);

        // ======================================================================
        // 接続関数
        // ======================================================================

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern NMC_RESULT NMC_Connect(
            IntPtr hDevice,
            NMC_FLAGS dwFlags,
            [MarshalAs(UnmanagedType.LPWStr)] string pszLogDirectoryPath);

        /// <summary>
        /// bWaitDisconnected is a C-style boolean: pass 1 or 0, not a managed bool, because the
        /// signature declares int.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_Disconnect(
            IntPtr hDevice,
            int bWaitDisconnected);

        /// <summary>
        /// pIsConnected comes back as an int, so test it against 0 and not against 1.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetConnectStatus(
            IntPtr hDevice,
            out int pIsConnected);

        // ======================================================================
        // 各種情報取得関数
        // ======================================================================

        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_StartSyncParam(
            IntPtr hDevice,
            int bWaitSyncParamStarted);

        /// <summary>
        /// Reports its state through an int flag, in the same way as NMC_GetConnectStatus.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetSyncParamStatus(
            IntPtr hDevice,
            out int pIsStarted);

        /// <summary>
        /// nLivePollingInterval goes to native code as a plain int, and nothing in this signature
        /// checks its range or gives its unit.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_StartLive(
            IntPtr hDevice,
            int nLivePollingInterval);

        /// <summary>
        /// Takes only the device handle. Check the returned status code to see whether it worked.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_StopLive(
            IntPtr hDevice);

        /// <summary>
        /// Returns its state as an int flag, so test it against 0.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetLiveStatus(
            IntPtr hDevice,
            out int pIsLiveStarted);

        /// <summary>
        /// Returns a length for one head and one NMC_FRAME_FORMAT. Pass the same nHeadNo and
        /// nFormat that the later NMC_GetLiveImage call uses, so the figure matches the frame that
        /// comes back.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetLiveImageMaxLength(
            IntPtr hDevice,
            int nHeadNo,
            NMC_FRAME_FORMAT nFormat,
            out int pLength);

        /// <summary>
        /// bForcibly is a C-style boolean. ppLive points into native memory that this declaration
        /// does not marshal, so read it with Marshal or unsafe code before releasing it.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetLiveImage(
            IntPtr hDevice,
            int nHeadNo,
            int bForcibly,
            NMC_FRAME_FORMAT nFormat,
            out IntPtr ppLive);

        /// <summary>
        /// Takes back the ppLive pointer from NMC_GetLiveImage, and nHeadNo must match the one used
        /// to get it.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ReleaseLiveImage(
            IntPtr hDevice,
            int nHeadNo,
            IntPtr pLive);

        /// <summary>
        /// NMC_MODE is read straight from native code, so a value outside the enum's named members
        /// can still arrive and should be handled.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetMode(
            IntPtr hDevice,
            out NMC_MODE pMode);

        // ======================================================================
        // モード変更関数
        // ======================================================================

        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_Stop(
            IntPtr hDevice,
            int bWaitModeChanged);

        /// <summary>
        /// Every mode-change function in this group has the same shape: the device handle and an
        /// int C-style boolean, with the outcome given only by NMC_RESULT.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_View(
            IntPtr hDevice,
            int bWaitModeChanged);

        /// <summary>
        /// Same shape as NMC_Stop and NMC_View, so pass 0 or 1 for bWaitModeChanged.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_Arm(
            IntPtr hDevice,
            int bWaitModeChanged);

        /// <summary>
        /// Same shape as the other mode-change functions.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_Rec(
            IntPtr hDevice,
            int bWaitModeChanged);

        /// <summary>
        /// Same shape as the other mode-change functions.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_Pause(
            IntPtr hDevice,
            int bWaitModeChanged);

        /// <summary>
        /// Same shape as the other mode-change functions.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_Play(
            IntPtr hDevice,
            int bWaitModeChanged);

        /// <summary>
        /// Same shape as the other mode-change functions. The signature does not show how it
        /// differs from NMC_Play.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_LPlay(
            IntPtr hDevice,
            int bWaitModeChanged);

        // ======================================================================
        // パラメータ制御関数
        // ======================================================================

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern NMC_RESULT NMC_InquiryParam(
            IntPtr hDevice,
            int nHeadNo,
            NMC_PARAMID nParamID,
            [MarshalAs(UnmanagedType.LPWStr)] string pszArgs,
            out IntPtr ppszParam);

        /// <summary>
        /// Unlike NMC_InquiryParam, it takes no argument string. The IntPtr it writes is handed
        /// back through NMC_ReleaseParam.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetParam(
            IntPtr hDevice,
            int nHeadNo,
            NMC_PARAMID nParamID,
            out IntPtr ppszParam);

        /// <summary>
        /// CharSet.Unicode with LPWStr makes the marshaller pass pszParam as a null-terminated
        /// UTF-16 copy that lasts only for this call, so native code cannot hold on to it.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern NMC_RESULT NMC_SetParam(
            IntPtr hDevice,
            int nHeadNo,
            NMC_PARAMID nParamID,
            [MarshalAs(UnmanagedType.LPWStr)] string pszParam);

        /// <summary>
        /// Takes no device handle, only the string pointer from NMC_GetParam, NMC_InquiryParam or
        /// NMC_ParseNotificationAsParameterChanged.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ReleaseParam(
            IntPtr pszParam);

        // ======================================================================
        // ファイルダウンロード関数
        // ======================================================================

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern NMC_RESULT NMC_StartMcffDownload(
            IntPtr hDevice,
            int nHeadNo,
            [MarshalAs(UnmanagedType.LPWStr)] string pszDirectoryPath,
            [MarshalAs(UnmanagedType.LPWStr)] string pszBaseName);

        /// <summary>
        /// Has the same parameters as NMC_StartMcffDownload. Both strings are marshalled as UTF-16
        /// for the call only.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern NMC_RESULT NMC_StartFcDownload(
            IntPtr hDevice,
            int nHeadNo,
            [MarshalAs(UnmanagedType.LPWStr)] string pszDirectoryPath,
            [MarshalAs(UnmanagedType.LPWStr)] string pszBaseName);

        /// <summary>
        /// stCommon goes by value. The [In] array is copied to native code only and is not copied
        /// back, and nConfigCount should equal pConfigList.Length. For example, three configs means
        /// nConfigCount = 3.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern NMC_RESULT NMC_StartMultiFcDownload(
            IntPtr hDevice,
            int nHeadNo,
            NMC_FC_COMMON stCommon,
            int nConfigCount,
            [In] NMC_FC_CONFIG[] pConfigList);

        /// <summary>
        /// bWaitAborted is a C-style boolean, and nHeadNo chooses the head whose download is
        /// aborted.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_AbortDownload(
            IntPtr hDevice,
            int nHeadNo,
            int bWaitAborted);

        /// <summary>
        /// Fills an NMC_DOWNLOAD_PROGRESS by value, the same struct that
        /// NMC_ParseNotificationAsDownloading writes.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetDownloadProgress(
            IntPtr hDevice,
            out NMC_DOWNLOAD_PROGRESS pProgress);

        // ======================================================================
        // ファイルダウンロード設定関数
        // ======================================================================

        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetDownloadInterface(
            IntPtr hDevice,
            out NMC_DOWNLOAD_INTERFACE pInterface);

        /// <summary>
        /// Setter paired with NMC_GetDownloadInterface. The enum goes to native code by value and
        /// is not checked here.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_SetDownloadInterface(
            IntPtr hDevice,
            NMC_DOWNLOAD_INTERFACE nInterface);

        /// <summary>
        /// Reads the conversion setting for the device into an enum, which may hold an unnamed
        /// value.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetFcConversionMethod(
            IntPtr hDevice,
            out NMC_FC_CONVERSION_METHOD pMethod);

        /// <summary>
        /// Setter paired with NMC_GetFcConversionMethod.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_SetFcConversionMethod(
            IntPtr hDevice,
            NMC_FC_CONVERSION_METHOD nMethod);

        /// <summary>
        /// Reads the output file format setting for the device into an enum.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetFcFileFormat(
            IntPtr hDevice,
            out NMC_FC_FILE_FORMAT pFormat);

        /// <summary>
        /// Setter paired with NMC_GetFcFileFormat.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_SetFcFileFormat(
            IntPtr hDevice,
            NMC_FC_FILE_FORMAT nFormat);

        /// <summary>
        /// The frame rate comes back as a fraction. For example, pNumerator 30000 and pDenominator
        /// 1001 give 30000/1001 ≈ 29.97 fps, which is why two ints are used and not one.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetFcAviFps(
            IntPtr hDevice,
            out int pNumerator,
            out int pDenominator);

        /// <summary>
        /// Takes the rate as numerator over denominator. The native function decides whether a zero
        /// denominator is accepted.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_SetFcAviFps(
            IntPtr hDevice,
            int nNumerator,
            int nDenominator);

        /// <summary>
        /// Reads the content selection setting into an NMC_FC_SI_CONTENT enum.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetFcSiContentSelection(
            IntPtr hDevice,
            out NMC_FC_SI_CONTENT pContent);

        /// <summary>
        /// Setter paired with NMC_GetFcSiContentSelection.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_SetFcSiContentSelection(
            IntPtr hDevice,
            NMC_FC_SI_CONTENT nContent);

        /// <summary>
        /// Reads the font size setting into an NMC_FC_SI_FONT_SIZE enum.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetFcSiFontSize(
            IntPtr hDevice,
            out NMC_FC_SI_FONT_SIZE pFontSize);

        /// <summary>
        /// Setter paired with NMC_GetFcSiFontSize.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_SetFcSiFontSize(
            IntPtr hDevice,
            NMC_FC_SI_FONT_SIZE nFontSize);

        /// <summary>
        /// pEnabled is a C-style boolean returned as an int.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetFcSiEnableFrameTime(
            IntPtr hDevice,
            out int pEnabled);

        /// <summary>
        /// bEnabled is a C-style boolean: pass 0 or 1.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_SetFcSiEnableFrameTime(
            IntPtr hDevice,
            int bEnabled);

        /// <summary>
        /// Reads the frame time format setting into an NMC_FC_SI_FRAMETIME_FORMAT enum.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetFcSiFrameTimeFormat(
            IntPtr hDevice,
            out NMC_FC_SI_FRAMETIME_FORMAT pFormat);

        /// <summary>
        /// Setter paired with NMC_GetFcSiFrameTimeFormat.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_SetFcSiFrameTimeFormat(
            IntPtr hDevice,
            NMC_FC_SI_FRAMETIME_FORMAT nFormat);

        // ======================================================================
        // 通知受信関数
        // ======================================================================

        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_EnableNotification(
            IntPtr hDevice,
            NMC_FLAGS dwFlags);

        /// <summary>
        /// Takes the same NMC_FLAGS type as NMC_EnableNotification, so the flags name the same
        /// notification groups.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ClearNotification(
            IntPtr hDevice,
            NMC_FLAGS dwFlags);

        /// <summary>
        /// pType tells which NMC_ParseNotificationAs* function fits the handle in phNotification.
        /// That handle must later go to NMC_ReleaseNotification.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_GetNotification(
            IntPtr hDevice,
            NMC_FLAGS dwFlags,
            out NMC_NOTIFICATION_TYPE pType,
            out IntPtr phNotification);

        /// <summary>
        /// Takes the handle from NMC_GetNotification. Parse the handle before this call, because
        /// afterwards it must not be used.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ReleaseNotification(
            IntPtr hNotification);

        /// <summary>
        /// fnCallback is a raw function pointer. If it comes from
        /// Marshal.GetFunctionPointerForDelegate, that delegate must stay referenced while it is
        /// registered, because the garbage collector cannot see the native copy. pUserData is
        /// passed as an opaque IntPtr.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_SetOnNotification(
            IntPtr hDevice,
            IntPtr fnCallback,
            IntPtr pUserData);

        // ======================================================================
        // 通知情報取得関数
        // ======================================================================

        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ParseNotificationAsDeviceError(
            IntPtr hNotification,
            out NMC_ERROR_DETAIL pErrorDetail);

        /// <summary>
        /// Warnings use their own NMC_DEVICE_WARNING_DETAIL struct, while error, connect,
        /// disconnect and sync notifications all parse into NMC_ERROR_DETAIL.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ParseNotificationAsDeviceWarning(
            IntPtr hNotification,
            out NMC_DEVICE_WARNING_DETAIL pWarningDetail);

        /// <summary>
        /// Fills an NMC_DEVICE_STATUS_CHANGED by value from the notification handle.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ParseNotificationAsDeviceStatusChanged(
            IntPtr hNotification,
            out NMC_DEVICE_STATUS_CHANGED pDeviceStatusChanged);

        /// <summary>
        /// Shares the NMC_ERROR_DETAIL struct with the device error parser above.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ParseNotificationAsLibraryError(
            IntPtr hNotification,
            out NMC_ERROR_DETAIL pErrorDetail);

        /// <summary>
        /// The connection result comes back as an NMC_ERROR_DETAIL.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ParseNotificationAsConnected(
            IntPtr hNotification,
            out NMC_ERROR_DETAIL pErrorDetail);

        /// <summary>
        /// Same output struct as NMC_ParseNotificationAsConnected.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ParseNotificationAsDisconnected(
            IntPtr hNotification,
            out NMC_ERROR_DETAIL pErrorDetail);

        /// <summary>
        /// Same output struct as the connect and disconnect parsers.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ParseNotificationAsSyncParamStarted(
            IntPtr hNotification,
            out NMC_ERROR_DETAIL pErrorDetail);

        /// <summary>
        /// Returns both the changed NMC_PARAMID and a native string pointer. That pointer is of the
        /// kind NMC_ReleaseParam takes, and its length can be read with wcslen below.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ParseNotificationAsParameterChanged(
            IntPtr hNotification,
            out NMC_PARAMID paramId,
            out IntPtr ppszParam);

        /// <summary>
        /// Returns the new mode in the same enum as NMC_GetMode.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ParseNotificationAsModeChanged(
            IntPtr hNotification,
            out NMC_MODE pMode);

        /// <summary>
        /// Fills the same progress struct as NMC_GetDownloadProgress.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ParseNotificationAsDownloading(
            IntPtr hNotification,
            out NMC_DOWNLOAD_PROGRESS pProgress);

        /// <summary>
        /// Returns only the head number. The image itself must be fetched with NMC_GetLiveImage for
        /// that head.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_ParseNotificationAsLiveUpdated(
            IntPtr hNotification,
            out int nHeadNo);

        // ======================================================================
        // カメラ制御関数
        // ======================================================================

        [DllImport(DllName)]
        public static extern unsafe NMC_RESULT NMC_GetFszCapability(
            IntPtr hDevice,
            int nHeadNo,
            int nMaxCapabilityCount,
            NMC_FSZ_CAPABILITY* pCapabilityList,
            out int pCapabilityCount);

        /// <summary>
        /// Computes a frame rate for a given width and height on one head. The result is an int, so
        /// any fractional rate is not shown here.
        /// </summary>
        [DllImport(DllName)]
        public static extern NMC_RESULT NMC_CalculateMaxFrameRate(
            IntPtr hDevice,
            int nHeadNo,
            int nWidth,
            int nHeight,
            out int pMaxFrameRate);

        // ======================================================================
        // 文字列・メモリ操作（C ランタイム・Windows API）
        // ======================================================================

        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nuint wcslen(IntPtr str);

        /// <summary>
        /// dst_size counts UTF-16 characters including the terminator. For a 5-character source,
        /// dst needs a capacity of at least 6 and dst_size must be 6. A nonzero return is the C
        /// runtime's error code.
        /// </summary>
        [DllImport("msvcrt.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int wcscpy_s(
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder dst,
            nuint dst_size,
            IntPtr src);

        /// <summary>
        /// Maps RtlMoveMemory, which copies size bytes and allows the source and destination to
        /// overlap. Size is in bytes, so 5 UTF-16 characters plus their terminator are 12 bytes.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern unsafe void CopyMemory(void* dst, IntPtr src, nuint size);
    }
}
