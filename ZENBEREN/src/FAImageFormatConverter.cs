/*
 * Wraps a native pixel-format converter: callers set a target PfncFormat and then convert from one
 * FAImage into another, getting an int status back. The output format is stored by native code and
 * read back through getOutputFormat.
 */
using System;
using System.Runtime.InteropServices;

namespace ZENBEREN {

public class FAImageFormatConverter : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal FAImageFormatConverter(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(FAImageFormatConverter obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~FAImageFormatConverter() {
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
          LanveVanPINVOKE.delete_FAImageFormatConverter(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public FAImageFormatConverter() : this(LanveVanPINVOKE.new_FAImageFormatConverter(), true) {
  }

  public void setOutputFormat(PfncFormat arg0) {
    // The enum crosses to native code as its int value.
    LanveVanPINVOKE.FAImageFormatConverter_setOutputFormat(swigCPtr, (int)arg0);
  }

  public PfncFormat getOutputFormat() {
    return (PfncFormat)LanveVanPINVOKE.FAImageFormatConverter_getOutputFormat(swigCPtr);
  }

  public int convert(FAImage destination, FAImage source) {
    // Destination comes first and source second. Any pending native exception is rethrown before
    // the status is returned.
    int ret = LanveVanPINVOKE.FAImageFormatConverter_convert(swigCPtr, FAImage.getCPtr(destination), FAImage.getCPtr(source));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
}

}
