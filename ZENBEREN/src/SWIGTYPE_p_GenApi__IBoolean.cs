/*
 * Opaque wrapper that only stores a native pointer for native calls. It does not own or free it.
 */
namespace ZENBEREN {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_GenApi__IBoolean {
  private HandleRef swigCPtr;

  /// <summary>
  /// futureUse has no effect and the pointer is kept as given.
  /// </summary>
  internal SWIGTYPE_p_GenApi__IBoolean(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_GenApi__IBoolean() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_GenApi__IBoolean obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
