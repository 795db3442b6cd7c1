/*
 * Forwards each call to a LanveVanPINVOKE entry point and hands over the native pointer held in
 * swigCPtr. Read, Write and Upgrade pass a raw buffer together with an address and a byte size.
 * The schema-version calls exchange version data with the native object. Only a wrapper built with
 * cMemoryOwn true deletes the native object, and disposal deletes it at most once.
 */
using System;
using System.Runtime.InteropServices;

namespace ZENBEREN {

public class GenCP : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal GenCP(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    // HandleRef keeps this wrapper reachable until each native call that receives it returns, so
    // the finalizer cannot delete the native object during that call.
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(GenCP obj) {
    // A null wrapper reaches native code as a zero pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~GenCP() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // A zero handle marks a wrapper that is already disposed, so a second Dispose does nothing.
      // The owner flag is cleared before delete_GenCP so the object is freed only once.
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          LanveVanPINVOKE.delete_GenCP(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public virtual int Init() {
    return LanveVanPINVOKE.GenCP_Init(swigCPtr);
  }

  public virtual int Deinit() {
    return LanveVanPINVOKE.GenCP_Deinit(swigCPtr);
  }

  public virtual int Read(SWIGTYPE_p_void buffer, long addr, long sz) {
    return LanveVanPINVOKE.GenCP_Read(swigCPtr, SWIGTYPE_p_void.getCPtr(buffer), addr, sz);
  }

  public virtual int Write(SWIGTYPE_p_void buffer, long addr, long sz) {
    return LanveVanPINVOKE.GenCP_Write(swigCPtr, SWIGTYPE_p_void.getCPtr(buffer), addr, sz);
  }

  public virtual int Upgrade(SWIGTYPE_p_void buffer, long sz) {
    return LanveVanPINVOKE.GenCP_Upgrade(swigCPtr, SWIGTYPE_p_void.getCPtr(buffer), sz);
  }

  public int GetMinSchemaVersion(SWIGTYPE_p_std__string sver) {
    int ret = LanveVanPINVOKE.GenCP_GetMinSchemaVersion(swigCPtr, SWIGTYPE_p_std__string.getCPtr(sver));
    // Rethrows any error the native call recorded as a managed exception, and the returned code is
    // lost.
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int GetSchemaVersions(_schemaVersions svers) {
    int ret = LanveVanPINVOKE.GenCP_GetSchemaVersions(swigCPtr, _schemaVersions.getCPtr(svers));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int SetSchemaVersions(_schemaVersions svers) {
    int ret = LanveVanPINVOKE.GenCP_SetSchemaVersions(swigCPtr, _schemaVersions.getCPtr(svers));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int CompareSchemaVersion(ushort ver_major, ushort ver_minor, ushort ver_subminor) {
    return LanveVanPINVOKE.GenCP_CompareSchemaVersion(swigCPtr, ver_major, ver_minor, ver_subminor);
  }

}

}
