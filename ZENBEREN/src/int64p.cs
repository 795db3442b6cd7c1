/*
 * Holds a single native 64-bit integer so it can be passed where native code expects a pointer to
 * long long. The public constructor allocates this cell and owns it. assign and value write and
 * read the cell natively, and cast exposes its address.
 */
using System;
using System.Runtime.InteropServices;

namespace ZENBEREN {

public class int64p : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal int64p(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(int64p obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~int64p() {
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
          LanveVanPINVOKE.delete_int64p(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public int64p() : this(LanveVanPINVOKE.new_int64p(), true) {
  }

  public void assign(long value) {
    LanveVanPINVOKE.int64p_assign(swigCPtr, value);
  }

  public long value() {
    long ret = LanveVanPINVOKE.int64p_value(swigCPtr);
    return ret;
  }

  public SWIGTYPE_p_long_long cast() {
    // The returned pointer wrapper does not own the cell, so disposing it leaves the cell in
    // place. Zero gives null.
    IntPtr cPtr = LanveVanPINVOKE.int64p_cast(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_long_long(cPtr, false);
  }

  public static int64p frompointer(SWIGTYPE_p_long_long t) {
    // Wraps an existing native pointer without ownership, so disposing the result never deletes
    // memory it did not allocate. A zero pointer gives null.
    IntPtr cPtr = LanveVanPINVOKE.int64p_frompointer(SWIGTYPE_p_long_long.getCPtr(t));
    return (cPtr == IntPtr.Zero) ? null : new int64p(cPtr, false);
  }
}

}
