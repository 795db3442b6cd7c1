/*
 * Wraps one native calibration object and forwards every call to a LanveVanPINVOKE entry point,
 * passing the stored handle. The public constructor builds the native object from a node map. The
 * calibrate overloads, loadParameters and applyLSCCorrection each return the native integer result
 * unchanged. Each of them first rethrows any exception the native side left pending. Dispose
 * deletes the native object at most once, and only when this wrapper owns it.
 */
namespace ZENBEREN {

using System;
using System.Runtime.InteropServices;

public class LSCCalibrate : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  /// <summary>
  /// cMemoryOwn decides whether Dispose deletes the native object. Wrapping the pointer in a
  /// HandleRef tied to this keeps the wrapper reachable while a native call is using the pointer.
  /// </summary>
  internal LSCCalibrate(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(LSCCalibrate obj) {
    // A null wrapper maps to a zero handle, so the native side receives a null pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~LSCCalibrate() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock and the zeroed handle make a second or concurrent Dispose, including the
    // finalizer's, do nothing.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          LanveVanPINVOKE.delete_LSCCalibrate(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Passing true gives this wrapper ownership of the native object that new_LSCCalibrate creates.
  /// </summary>
  public LSCCalibrate(SWIGTYPE_p_GenApi__INodeMap nodemap) : this(LanveVanPINVOKE.new_LSCCalibrate(SWIGTYPE_p_GenApi__INodeMap.getCPtr(nodemap)), true) {
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// This overload passes a file name along with the image. The overload below passes only the
  /// image.
  /// </summary>
  public int calibrate(FAImage img, gcstring filename) {
    int ret = LanveVanPINVOKE.LSCCalibrate_calibrate__SWIG_0(swigCPtr, FAImage.getCPtr(img), gcstring.getCPtr(filename));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int calibrate(FAImage img) {
    int ret = LanveVanPINVOKE.LSCCalibrate_calibrate__SWIG_1(swigCPtr, FAImage.getCPtr(img));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int loadParameters(gcstring filename) {
    int ret = LanveVanPINVOKE.LSCCalibrate_loadParameters(swigCPtr, gcstring.getCPtr(filename));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int applyLSCCorrection(FAImage in_, FAImage out_, ushort image_pix_max) {
    int ret = LanveVanPINVOKE.LSCCalibrate_applyLSCCorrection(swigCPtr, FAImage.getCPtr(in_), FAImage.getCPtr(out_), image_pix_max);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
