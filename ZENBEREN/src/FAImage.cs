/*
 * Wraps a native image described by pixel format, width, height and horizontal padding. The image
 * can own its pixels, point at a caller buffer, or take its data from an FAGrabResultPtr.
 * PfncFormat values cross the interop boundary as int and are cast back on return. Every
 * constructor and the static create produce owning wrappers, and only the copy constructor and
 * attachGrabResult check for pending native exceptions.
 */
using System;
using System.Runtime.InteropServices;

namespace ZENBEREN {

public class FAImage : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal FAImage(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(FAImage obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~FAImage() {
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
          LanveVanPINVOKE.delete_FAImage(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public FAImage() : this(LanveVanPINVOKE.new_FAImage__SWIG_0(), true) {
  }

  public FAImage(FAImage arg0) : this(LanveVanPINVOKE.new_FAImage__SWIG_1(FAImage.getCPtr(arg0)), true) {
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Unlike the overload below, this one also hands native code the raw pointer in ptr along with
  /// the layout values.
  /// </summary>
  public FAImage(PfncFormat f, uint w, uint h, int paddingX, SWIGTYPE_p_void ptr) : this(LanveVanPINVOKE.new_FAImage__SWIG_2((int)f, w, h, paddingX, SWIGTYPE_p_void.getCPtr(ptr)), true) {
  }

  public FAImage(PfncFormat f, uint w, uint h, int paddingX) : this(LanveVanPINVOKE.new_FAImage__SWIG_3((int)f, w, h, paddingX), true) {
  }

  public static FAImage create(PfncFormat f, uint w, uint h, int paddingX) {
    // Wraps the pointer from the native factory with ownership true, so the caller must Dispose
    // the result or leave it to the finalizer.
    return new FAImage(LanveVanPINVOKE.FAImage_create((int)f, w, h, paddingX), true);
  }

  public SWIGTYPE_p_unsigned_char getBuffer() {
    IntPtr cPtr = LanveVanPINVOKE.FAImage_getBuffer__SWIG_0(swigCPtr);
    // A non-owning view of the pixel bytes, or null when native code returns a zero pointer.
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_unsigned_char(cPtr, false);
  }

  public uint getByteCount() {
    return LanveVanPINVOKE.FAImage_getByteCount(swigCPtr);
  }

  public uint getStride() {
    return LanveVanPINVOKE.FAImage_getStride(swigCPtr);
  }

  public uint getWidth() {
    return LanveVanPINVOKE.FAImage_getWidth(swigCPtr);
  }

  public uint getHeight() {
    return LanveVanPINVOKE.FAImage_getHeight(swigCPtr);
  }

  public int getpaddingX() {
    return LanveVanPINVOKE.FAImage_getpaddingX(swigCPtr);
  }

  public bool isValid() {
    return LanveVanPINVOKE.FAImage_isValid(swigCPtr);
  }

  public PfncFormat getPixelType() {
    // The int from native code is cast to PfncFormat with no range check, so a value with no named
    // member comes back as a bare number.
    return (PfncFormat)LanveVanPINVOKE.FAImage_getPixelType(swigCPtr);
  }

  public void reset(PfncFormat f, uint w, uint h) {
    LanveVanPINVOKE.FAImage_reset(swigCPtr, (int)f, w, h);
  }

  public void attachGrabResult(FAGrabResultPtr arg0) {
    LanveVanPINVOKE.FAImage_attachGrabResult(swigCPtr, FAGrabResultPtr.getCPtr(arg0));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public void attachUserBuffer(SWIGTYPE_p_void buf, uint byteCount, PfncFormat type, uint width, uint height, uint paddingX) {
    LanveVanPINVOKE.FAImage_attachUserBuffer(swigCPtr, SWIGTYPE_p_void.getCPtr(buf), byteCount, (int)type, width, height, paddingX);
  }
}

}
