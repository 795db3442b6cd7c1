/*
 * Wraps a native feature-saver object built from an FACamera, which reads and writes data through
 * files or gcstring buffers via LanveVanPINVOKE. Each public method passes the held native handle
 * and rethrows any exception the interop layer recorded as pending before returning the int
 * result. The native object is deleted at most once, by Dispose or the finalizer, and only when
 * this wrapper owns it.
 */
using System;
using System.Runtime.InteropServices;

namespace ZENBEREN {

public class FAFeatureSaver : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must delete the native object. It is cleared on first release, so a
  /// later Dispose or finalizer cannot delete the object twice.
  /// </summary>
  protected bool swigCMemOwn;

  internal FAFeatureSaver(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    // HandleRef keeps this wrapper reachable for the length of each P/Invoke call, so the
    // finalizer cannot delete the native object while a call is still using it.
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(FAFeatureSaver obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~FAFeatureSaver() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock serializes an explicit Dispose against the finalizer or another thread. Zeroing the
    // handle afterward turns every repeat call into a no-op.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          LanveVanPINVOKE.delete_FAFeatureSaver(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public FAFeatureSaver(FACamera arg0) : this(LanveVanPINVOKE.new_FAFeatureSaver(FACamera.getCPtr(arg0)), true) {
  }

  public int SaveToFile(gcstring filename) {
    int ret = LanveVanPINVOKE.FAFeatureSaver_SaveToFile(swigCPtr, gcstring.getCPtr(filename));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int SaveAllToFile(gcstring filename) {
    int ret = LanveVanPINVOKE.FAFeatureSaver_SaveAllToFile(swigCPtr, gcstring.getCPtr(filename));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int LoadFromFile(gcstring filename) {
    int ret = LanveVanPINVOKE.FAFeatureSaver_LoadFromFile(swigCPtr, gcstring.getCPtr(filename));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int SaveToString(gcstring str) {
    int ret = LanveVanPINVOKE.FAFeatureSaver_SaveToString(swigCPtr, gcstring.getCPtr(str));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int SaveAllToString(gcstring str) {
    int ret = LanveVanPINVOKE.FAFeatureSaver_SaveAllToString(swigCPtr, gcstring.getCPtr(str));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int LoadFromString(gcstring str) {
    int ret = LanveVanPINVOKE.FAFeatureSaver_LoadFromString(swigCPtr, gcstring.getCPtr(str));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
}

}
