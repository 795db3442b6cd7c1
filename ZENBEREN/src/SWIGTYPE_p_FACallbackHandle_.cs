/*
 * Holds a native pointer for passing to LanveVanPINVOKE calls. It has no Dispose and frees
 * nothing.
 */
namespace ZENBEREN {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_FACallbackHandle_ {
  private HandleRef swigCPtr;

  /// <summary>
  /// futureUse is ignored and the pointer is stored as given.
  /// </summary>
  internal SWIGTYPE_p_FACallbackHandle_(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_FACallbackHandle_() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_FACallbackHandle_ obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
