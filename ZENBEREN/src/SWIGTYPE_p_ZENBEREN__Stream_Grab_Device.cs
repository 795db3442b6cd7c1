/*
 * Opaque carrier for a native pointer that is passed to LanveVanPINVOKE calls via getCPtr. It owns
 * nothing and has no cleanup.
 */
namespace ZENBEREN {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_ZENBEREN__Stream_Grab_Device {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_ZENBEREN__Stream_Grab_Device(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_ZENBEREN__Stream_Grab_Device() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// A null argument becomes a zero handle.
  /// </summary>
  public static HandleRef getCPtr(SWIGTYPE_p_ZENBEREN__Stream_Grab_Device obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
