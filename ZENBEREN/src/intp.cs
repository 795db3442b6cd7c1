/*
 * Holds a single native int so it can be passed where native code expects a pointer to int. The
 * public constructor allocates this cell and owns it. assign and value write and read the cell
 * natively, and cast exposes its address.
 */
using System;
using System.Runtime.InteropServices;

namespace ZENBEREN {

public class intp : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal intp(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(intp obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~intp() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          // Frees the cell only when this wrapper allocated it; wrappers from frompointer just
          // clear their handle.
          LanveVanPINVOKE.delete_intp(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public intp() : this(LanveVanPINVOKE.new_intp(), true) {
  }

  public void assign(int value) {
    LanveVanPINVOKE.intp_assign(swigCPtr, value);
  }

  public int value() {
    int ret = LanveVanPINVOKE.intp_value(swigCPtr);
    return ret;
  }

  public SWIGTYPE_p_int cast() {
    // The returned pointer wrapper does not own the cell, so disposing it leaves the cell in
    // place. Zero gives null.
    IntPtr cPtr = LanveVanPINVOKE.intp_cast(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_int(cPtr, false);
  }

  public static intp frompointer(SWIGTYPE_p_int t) {
    // Wraps an existing native int pointer without ownership, so disposing the result deletes
    // nothing. A zero pointer gives null.
    IntPtr cPtr = LanveVanPINVOKE.intp_frompointer(SWIGTYPE_p_int.getCPtr(t));
    return (cPtr == IntPtr.Zero) ? null : new intp(cPtr, false);
  }

}

}
