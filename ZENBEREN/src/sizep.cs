/*
 * Wraps a native cell holding one unsigned value. The public constructor allocates an owned cell,
 * and assign and value write and read it. cast and frompointer convert between the cell and a raw
 * pointer wrapper. Wrappers made by frompointer do not own the cell, so disposing them frees
 * nothing.
 */
namespace ZENBEREN {

using System;
using System.Runtime.InteropServices;

public class sizep : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal sizep(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(sizep obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~sizep() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // Deletes the cell at most once, and only when owned. The handle is then zeroed so later calls
    // do nothing.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          LanveVanPINVOKE.delete_sizep(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public sizep() : this(LanveVanPINVOKE.new_sizep(), true) {
  }

  public void assign(uint value) {
    LanveVanPINVOKE.sizep_assign(swigCPtr, value);
  }

  public uint value() {
    uint ret = LanveVanPINVOKE.sizep_value(swigCPtr);
    return ret;
  }

  public SWIGTYPE_p_unsigned___int64 cast() {
    IntPtr cPtr = LanveVanPINVOKE.sizep_cast(swigCPtr);
    // A zero pointer yields null. Otherwise the returned wrapper refers to the cell without owning
    // it.
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_unsigned___int64(cPtr, false);
  }

  public static sizep frompointer(SWIGTYPE_p_unsigned___int64 t) {
    IntPtr cPtr = LanveVanPINVOKE.sizep_frompointer(SWIGTYPE_p_unsigned___int64.getCPtr(t));
    // Passing false keeps the new wrapper from deleting memory that belongs to the pointer's
    // source.
    return (cPtr == IntPtr.Zero) ? null : new sizep(cPtr, false);
  }

}

}
