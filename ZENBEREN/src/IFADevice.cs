/*
 * Exposes a native camera device: opening and closing it, reading and writing raw memory at an
 * address, saving its XML to a file, and starting and stopping grabbing. Results come either by
 * polling RetrieveResult or through registered ImageEventHandler and CameraEventHandler objects.
 * Each method forwards to LanveVanPINVOKE with the handle in swigCPtr. Methods whose native call
 * can record an error check for a pending exception afterwards and rethrow it in managed code.
 */
using System;
using System.Runtime.InteropServices;

namespace ZENBEREN {

public class IFADevice : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal IFADevice(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IFADevice obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IFADevice() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // Deletes the native device only when this wrapper owns it, and clears the handle either
      // way.
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          LanveVanPINVOKE.delete_IFADevice(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public virtual bool isValid() {
    return LanveVanPINVOKE.IFADevice_isValid(swigCPtr);
  }

  public virtual int Open() {
    return LanveVanPINVOKE.IFADevice_Open(swigCPtr);
  }

  public virtual int Close() {
    return LanveVanPINVOKE.IFADevice_Close(swigCPtr);
  }

  public virtual int SaveXML(string fn) {
    return LanveVanPINVOKE.IFADevice_SaveXML(swigCPtr, fn);
  }

  /// <summary>
  /// buffer is passed as a raw native pointer, and addr and sz are passed through unchanged as
  /// 64-bit values with no managed range check.
  /// </summary>
  public virtual int Read(SWIGTYPE_p_void buffer, long addr, long sz) {
    return LanveVanPINVOKE.IFADevice_Read(swigCPtr, SWIGTYPE_p_void.getCPtr(buffer), addr, sz);
  }

  public virtual int Write(SWIGTYPE_p_void buffer, long addr, long sz) {
    return LanveVanPINVOKE.IFADevice_Write(swigCPtr, SWIGTYPE_p_void.getCPtr(buffer), addr, sz);
  }

  public virtual bool IsGrabbing() {
    return LanveVanPINVOKE.IFADevice_IsGrabbing(swigCPtr);
  }

  public virtual int StartGrabbing() {
    return LanveVanPINVOKE.IFADevice_StartGrabbing(swigCPtr);
  }

  public virtual int StopGrabbing() {
    return LanveVanPINVOKE.IFADevice_StopGrabbing(swigCPtr);
  }

  /// <summary>
  /// Passes usec and the handle of ptrGrabResult straight through. If native code recorded an
  /// exception, it is thrown here instead of the bool being returned.
  /// </summary>
  public virtual bool RetrieveResult(ulong usec, FAGrabResultPtr ptrGrabResult) {
    bool ret = LanveVanPINVOKE.IFADevice_RetrieveResult(swigCPtr, usec, FAGrabResultPtr.getCPtr(ptrGrabResult));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool IsCameraDeviceRemoved() {
    return LanveVanPINVOKE.IFADevice_IsCameraDeviceRemoved(swigCPtr);
  }

  public virtual FADeviceInfo GetDeviceInfo() {
    // Wraps the returned pointer without a zero check and without ownership. The result is
    // therefore never null, and disposing it does not delete the native device info.
    return new FADeviceInfo(LanveVanPINVOKE.IFADevice_GetDeviceInfo(swigCPtr), false);
  }

  public virtual void SetDeviceInfo(FADeviceInfo d) {
    // Rethrows any error the native setter recorded; otherwise nothing is reported back.
    LanveVanPINVOKE.IFADevice_SetDeviceInfo(swigCPtr, FADeviceInfo.getCPtr(d));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual SWIGTYPE_p_GenApi__INodeMap GetNodeMap() {
    IntPtr cPtr = LanveVanPINVOKE.IFADevice_GetNodeMap(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_GenApi__INodeMap(cPtr, false);
  }

  public virtual int RegisterImageEventHandler(ImageEventHandler handler) {
    // Native code receives only the handler's pointer. A handler made by its public constructor
    // owns its native object, so if it is collected while registered its finalizer deletes that
    // object. Keep a reference until DeregisterImageEventHandler.
    return LanveVanPINVOKE.IFADevice_RegisterImageEventHandler(swigCPtr, ImageEventHandler.getCPtr(handler));
  }

  public virtual int DeregisterImageEventHandler(ImageEventHandler handler) {
    return LanveVanPINVOKE.IFADevice_DeregisterImageEventHandler(swigCPtr, ImageEventHandler.getCPtr(handler));
  }

  public virtual int RegisterCameraEventHandler(CameraEventHandler arg0, gcstring node_name) {
    // node_name is passed as a gcstring handle, and a pending native error is rethrown before the
    // code is returned.
    int ret = LanveVanPINVOKE.IFADevice_RegisterCameraEventHandler(swigCPtr, CameraEventHandler.getCPtr(arg0), gcstring.getCPtr(node_name));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual int DeregisterCameraEventHandler(CameraEventHandler arg0, gcstring node_name) {
    int ret = LanveVanPINVOKE.IFADevice_DeregisterCameraEventHandler(swigCPtr, CameraEventHandler.getCPtr(arg0), gcstring.getCPtr(node_name));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
