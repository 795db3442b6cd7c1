/*
 * Keeps a native pointer so native calls can receive it again. This wrapper owns nothing and does
 * no cleanup.
 */
namespace ZENBEREN {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_f_p_FANodeHandle___void {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_f_p_FANodeHandle___void(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_f_p_FANodeHandle___void() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// Null becomes a zero handle.
  /// </summary>
  public static HandleRef getCPtr(SWIGTYPE_p_f_p_FANodeHandle___void obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
