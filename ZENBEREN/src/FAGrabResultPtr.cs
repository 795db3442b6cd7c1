/*
 * Wraps a native pointer-like object for grab results that can be created empty, copied from
 * another instance, filled by Allocate or Attach, and emptied by Release. The frame queries mirror
 * those of FAGrabResultData but go through this holder. __deref__ exposes the held record as a
 * non-owning FAGrabResultData. Only the copy constructor and Attach check for a pending interop
 * exception after the native call.
 */
using System;
using System.Runtime.InteropServices;

namespace ZENBEREN {

public class FAGrabResultPtr : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal FAGrabResultPtr(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(FAGrabResultPtr obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~FAGrabResultPtr() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          LanveVanPINVOKE.delete_FAGrabResultPtr(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public FAGrabResultPtr() : this(LanveVanPINVOKE.new_FAGrabResultPtr__SWIG_0(), true) {
  }

  /// <summary>
  /// Builds a new owning native object from the handle of arg0, and a null arg0 is passed as a zero
  /// handle. A pending exception is thrown only after the wrapper exists, so its finalizer still
  /// runs.
  /// </summary>
  public FAGrabResultPtr(FAGrabResultPtr arg0) : this(LanveVanPINVOKE.new_FAGrabResultPtr__SWIG_1(FAGrabResultPtr.getCPtr(arg0)), true) {
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public FAGrabResultData __deref__() {
    IntPtr cPtr = LanveVanPINVOKE.FAGrabResultPtr___deref__(swigCPtr);
    // The returned view is created with ownership false, so disposing it never deletes the record.
    // A zero pointer becomes null.
    return (cPtr == IntPtr.Zero) ? null : new FAGrabResultData(cPtr, false);
  }

  public void Allocate() {
    LanveVanPINVOKE.FAGrabResultPtr_Allocate(swigCPtr);
  }

  public void Attach(FAGrabResultData arg0) {
    // A null arg0 reaches native code as a zero handle. Any exception that native code records is
    // rethrown here.
    LanveVanPINVOKE.FAGrabResultPtr_Attach(swigCPtr, FAGrabResultData.getCPtr(arg0));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public void Release() {
    LanveVanPINVOKE.FAGrabResultPtr_Release(swigCPtr);
  }

  public bool GrabSucceeded() {
    return LanveVanPINVOKE.FAGrabResultPtr_GrabSucceeded(swigCPtr);
  }

  public uint GetWidth() {
    return LanveVanPINVOKE.FAGrabResultPtr_GetWidth(swigCPtr);
  }

  public uint GetHeight() {
    return LanveVanPINVOKE.FAGrabResultPtr_GetHeight(swigCPtr);
  }

  public uint GetOffsetX() {
    return LanveVanPINVOKE.FAGrabResultPtr_GetOffsetX(swigCPtr);
  }

  public uint GetOffsetY() {
    return LanveVanPINVOKE.FAGrabResultPtr_GetOffsetY(swigCPtr);
  }

  public ulong GetBlockID() {
    return LanveVanPINVOKE.FAGrabResultPtr_GetBlockID(swigCPtr);
  }

  public ulong GetTimeStamp() {
    return LanveVanPINVOKE.FAGrabResultPtr_GetTimeStamp(swigCPtr);
  }

  public uint GetImageSize() {
    return LanveVanPINVOKE.FAGrabResultPtr_GetImageSize(swigCPtr);
  }

  public uint GetPixelType() {
    return LanveVanPINVOKE.FAGrabResultPtr_GetPixelType(swigCPtr);
  }

  public SWIGTYPE_p_unsigned_char GetBuffer() {
    IntPtr cPtr = LanveVanPINVOKE.FAGrabResultPtr_GetBuffer(swigCPtr);
    // A non-owning view of the pixel bytes, or null when native code returns a zero pointer.
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_unsigned_char(cPtr, false);
  }

  public SWIGTYPE_p_void GetResultPtr() {
    IntPtr cPtr = LanveVanPINVOKE.FAGrabResultPtr_GetResultPtr(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_void(cPtr, false);
  }

  public int SetGrabResult(SWIGTYPE_p_void ptr) {
    return LanveVanPINVOKE.FAGrabResultPtr_SetGrabResult(swigCPtr, SWIGTYPE_p_void.getCPtr(ptr));
  }

  public int SetCbGrabResult(SWIGTYPE_p_void ptr) {
    return LanveVanPINVOKE.FAGrabResultPtr_SetCbGrabResult(swigCPtr, SWIGTYPE_p_void.getCPtr(ptr));
  }
}

}
