/*
 * Declares the Win32 SetThreadExecutionState call and its flags, through which a thread can keep
 * the system or display from sleeping; adding ES_CONTINUOUS keeps the request in force.
 */
using System.Runtime.InteropServices;

namespace Privenex.Domain.Utilities;

internal class NativeMethods
{
    // Import SetThreadExecutionState Win32 API and necessary flags
    [DllImport("kernel32.dll", CharSet = CharSet.Auto,SetLastError = true)]
    public static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);
}

public enum EXECUTION_STATE : uint
{
    ES_AWAYMODE_REQUIRED = 0x00000040,
    ES_CONTINUOUS = 0x80000000,
    ES_DISPLAY_REQUIRED = 0x00000002,
    ES_SYSTEM_REQUIRED = 0x00000001,
    ES_USER_PRESENT = 0x00000004
}
