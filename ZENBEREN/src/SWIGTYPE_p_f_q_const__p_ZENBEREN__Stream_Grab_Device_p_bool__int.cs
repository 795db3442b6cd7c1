/*
 * Stores one native pointer for passing into LanveVanPINVOKE calls through getCPtr. It has no
 * Dispose and never releases the pointer.
 */
namespace ZENBEREN {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_f_q_const__p_ZENBEREN__Stream_Grab_Device_p_bool__int {
  private HandleRef swigCPtr;

  /// <summary>
  /// futureUse has no effect and the pointer is kept as given.
  /// </summary>
  internal SWIGTYPE_p_f_q_const__p_ZENBEREN__Stream_Grab_Device_p_bool__int(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_f_q_const__p_ZENBEREN__Stream_Grab_Device_p_bool__int() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_f_q_const__p_ZENBEREN__Stream_Grab_Device_p_bool__int obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
