/*
 * Exposes a native device object's calls Init with a GenBaseStruct_t, Open, StartGrabbing,
 * StopGrabbing, Close and Deinit, and each returns the native int code unchanged. GetCP, GetTL and
 * GetXML return helper objects reached through the device, as wrappers that do not own them. The
 * only constructor is internal, so instances come from code that already holds a native pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace ZENBEREN {

public class IDeviceBase : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal IDeviceBase(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IDeviceBase obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IDeviceBase() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Deletes the native device only when this wrapper owns it. Afterwards every method passes a
  /// zero handle to native code.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          LanveVanPINVOKE.delete_IDeviceBase(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public virtual int Init(GenBaseStruct_t info) {
    return LanveVanPINVOKE.IDeviceBase_Init(swigCPtr, GenBaseStruct_t.getCPtr(info));
  }

  public virtual int Deinit() {
    return LanveVanPINVOKE.IDeviceBase_Deinit(swigCPtr);
  }

  public virtual int Open() {
    return LanveVanPINVOKE.IDeviceBase_Open(swigCPtr);
  }

  public virtual int Close() {
    return LanveVanPINVOKE.IDeviceBase_Close(swigCPtr);
  }

  public virtual int StartGrabbing() {
    return LanveVanPINVOKE.IDeviceBase_StartGrabbing(swigCPtr);
  }

  public virtual int StopGrabbing() {
    return LanveVanPINVOKE.IDeviceBase_StopGrabbing(swigCPtr);
  }

  public virtual bool IsCameraDeviceRemoved() {
    return LanveVanPINVOKE.IDeviceBase_IsCameraDeviceRemoved(swigCPtr);
  }

  public GenCP GetCP() {
    IntPtr cPtr = LanveVanPINVOKE.IDeviceBase_GetCP(swigCPtr);
    // A zero pointer gives null. A non-zero one is wrapped without ownership, so disposing the
    // GenCP never deletes the native object; GetTL and GetXML follow the same rule.
    return (cPtr == IntPtr.Zero) ? null : new GenCP(cPtr, false);
  }

  public CustomGenTL GetTL() {
    IntPtr cPtr = LanveVanPINVOKE.IDeviceBase_GetTL(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new CustomGenTL(cPtr, false);
  }

  public SWIGTYPE_p_ZENBEREN__GenICamXML GetXML() {
    IntPtr cPtr = LanveVanPINVOKE.IDeviceBase_GetXML(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_ZENBEREN__GenICamXML(cPtr, false);
  }

}

}
