/*
 * Wraps a native grab-result record that reports whether an acquisition succeeded and describes
 * the frame: size, offsets, block ID, timestamp, byte count, pixel type and raw buffer. The
 * getters forward straight to LanveVanPINVOKE with no pending-exception check. The pointer getters
 * wrap what native code returns without taking ownership. SetGrabResult and SetCbGrabResult hand a
 * raw pointer to the native object and return its int status.
 */
using System;
using System.Runtime.InteropServices;

namespace ZENBEREN {

public class FAGrabResultData : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal FAGrabResultData(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(FAGrabResultData obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~FAGrabResultData() {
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
          LanveVanPINVOKE.delete_FAGrabResultData(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public FAGrabResultData() : this(LanveVanPINVOKE.new_FAGrabResultData(), true) {
  }

  public bool GrabSucceeded() {
    return LanveVanPINVOKE.FAGrabResultData_GrabSucceeded(swigCPtr);
  }

  public uint GetWidth() {
    return LanveVanPINVOKE.FAGrabResultData_GetWidth(swigCPtr);
  }

  public uint GetHeight() {
    return LanveVanPINVOKE.FAGrabResultData_GetHeight(swigCPtr);
  }

  public uint GetOffsetX() {
    return LanveVanPINVOKE.FAGrabResultData_GetOffsetX(swigCPtr);
  }

  public uint GetOffsetY() {
    return LanveVanPINVOKE.FAGrabResultData_GetOffsetY(swigCPtr);
  }

  public ulong GetBlockID() {
    return LanveVanPINVOKE.FAGrabResultData_GetBlockID(swigCPtr);
  }

  public ulong GetTimeStamp() {
    return LanveVanPINVOKE.FAGrabResultData_GetTimeStamp(swigCPtr);
  }

  public uint GetImageSize() {
    return LanveVanPINVOKE.FAGrabResultData_GetImageSize(swigCPtr);
  }

  public uint GetPixelType() {
    return LanveVanPINVOKE.FAGrabResultData_GetPixelType(swigCPtr);
  }

  public SWIGTYPE_p_unsigned_char GetBuffer() {
    IntPtr cPtr = LanveVanPINVOKE.FAGrabResultData_GetBuffer(swigCPtr);
    // The wrapper is built with ownership false, so disposing it never frees the pixel memory. A
    // zero native pointer becomes null instead of a wrapper.
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_unsigned_char(cPtr, false);
  }

  public SWIGTYPE_p_void GetResultPtr() {
    IntPtr cPtr = LanveVanPINVOKE.FAGrabResultData_GetResultPtr(swigCPtr);
    // Same non-owning rule as GetBuffer: a zero pointer yields null, and disposing the wrapper
    // never frees anything.
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_void(cPtr, false);
  }

  public int SetGrabResult(SWIGTYPE_p_void ptr) {
    return LanveVanPINVOKE.FAGrabResultData_SetGrabResult(swigCPtr, SWIGTYPE_p_void.getCPtr(ptr));
  }

  public int SetCbGrabResult(SWIGTYPE_p_void ptr) {
    return LanveVanPINVOKE.FAGrabResultData_SetCbGrabResult(swigCPtr, SWIGTYPE_p_void.getCPtr(ptr));
  }

  public void Release() {
    // Calls only the native Release method. The managed handle stays set, and Dispose still
    // deletes the native object later if this wrapper owns it.
    LanveVanPINVOKE.FAGrabResultData_Release(swigCPtr);
  }
}

}
