/*
 * Stores one native pointer for use in later native calls. It neither owns nor releases the memory
 * behind it.
 */
namespace ZENBEREN {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_ZENBEREN__stream_grab_hdr_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_ZENBEREN__stream_grab_hdr_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Derived classes get a zero handle from this constructor.
  /// </summary>
  protected SWIGTYPE_p_ZENBEREN__stream_grab_hdr_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_ZENBEREN__stream_grab_hdr_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
