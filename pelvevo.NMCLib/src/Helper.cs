/*
 * Static helpers that read native error details, warning details and wide strings from pointers
 * into managed objects.
 */
using pelvevo.NMCLib.Native;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace pelvevo.NMCLib
{
    /// <summary>
    /// Internal to the library. Every member is static, so no instance is needed.
    /// </summary>
    internal class Helper
    {
        /// <summary>
        /// Copies the struct at the pointer into managed memory, then wraps it. Any exception
        /// during the read or the wrapping gives null, so callers must test for null rather than
        /// catch.
        /// </summary>
        public static ErrorDetail ReadNativeErrorDetail(nint errorDetailHandle)
        {
            try
            {
                var errorDetail = Marshal.PtrToStructure<NMC_ERROR_DETAIL>(errorDetailHandle);
                return new ErrorDetail(errorDetail);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same pattern as the error reader. A failed read or conversion returns null instead of
        /// throwing.
        /// </summary>
        public static WarningDetail ReadNativeWarningDetail(nint warningDetailHandle)
        {
            try
            {
                var warningDetail = Marshal.PtrToStructure<NMC_DEVICE_WARNING_DETAIL>(warningDetailHandle);
                return new WarningDetail(warningDetail);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Measures the wide string with wcslen, then allocates len+1 characters so the terminator
        /// fits. For example, a 5-character string gets a capacity of 6. It then copies the string
        /// with wcscpy_s.
        /// </summary>
        public static string ReadNativeString(nint nativeString, bool dispose)
        {
            try
            {
                var len = NativeMethods.wcslen(nativeString);

                var s = new StringBuilder((int)len + 1);
                var result = NativeMethods.wcscpy_s(s, (nuint)s.Capacity, nativeString);
                // A nonzero result from wcscpy_s gives null rather than a partly copied string.
                if (result != 0)
                {
                    return null;
                }
                return s.ToString();
            }
            finally
            {
                // This runs in finally, so the native buffer is released through NMC_ReleaseParam
                // even if the copy fails or throws.
                if (dispose)
                {
                    NativeMethods.NMC_ReleaseParam(nativeString);
                }
            }
        }
    }
}
