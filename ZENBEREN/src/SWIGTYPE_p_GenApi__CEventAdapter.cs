/*
 * Stores a native pointer of this type for use in later native calls. Nothing here deletes it.
 */
namespace ZENBEREN {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_GenApi__CEventAdapter {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_GenApi__CEventAdapter(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Lets derived classes start with a zero handle instead of a real pointer.
  /// </summary>
  protected SWIGTYPE_p_GenApi__CEventAdapter() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_GenApi__CEventAdapter obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
