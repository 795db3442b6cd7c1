/*
 * Wraps a native cell holding one string. The public constructor allocates an owned cell, and
 * assign and value copy a .NET string in and out. cast and frompointer convert between the cell
 * and a raw pointer wrapper. A wrapper from frompointer does not own the cell and frees nothing on
 * Dispose.
 */
namespace ZENBEREN {

using System;
using System.Runtime.InteropServices;

public class stringp : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal stringp(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(stringp obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~stringp() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // Deletes the cell at most once, and only when owned. The zeroed handle turns later Dispose
    // calls into no-ops.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          LanveVanPINVOKE.delete_stringp(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public stringp() : this(LanveVanPINVOKE.new_stringp(), true) {
  }

  public void assign(string value) {
    LanveVanPINVOKE.stringp_assign(swigCPtr, value);
    // Unlike value, assign checks for a pending native exception and rethrows it after the call.
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public string value() {
    string ret = LanveVanPINVOKE.stringp_value(swigCPtr);
    return ret;
  }

  public SWIGTYPE_p_std__string cast() {
    IntPtr cPtr = LanveVanPINVOKE.stringp_cast(swigCPtr);
    // A zero pointer yields null. Otherwise the result refers to the cell's string without owning
    // it.
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_std__string(cPtr, false);
  }

  public static stringp frompointer(SWIGTYPE_p_std__string t) {
    IntPtr cPtr = LanveVanPINVOKE.stringp_frompointer(SWIGTYPE_p_std__string.getCPtr(t));
    // false keeps this wrapper from deleting the string behind the given pointer.
    return (cPtr == IntPtr.Zero) ? null : new stringp(cPtr, false);
  }

}

}
