/*
 * Holds a native struct with two pointer members, stream_grab and event_grab, and each property
 * reads or writes them in native memory on every access. The public constructor allocates the
 * struct and owns it, while pointers read back are wrapped without ownership.
 */
using System;
using System.Runtime.InteropServices;

namespace ZENBEREN {

public class Grab_Device_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Grab_Device_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Grab_Device_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Grab_Device_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // Only an owning wrapper deletes the struct; a non-owning one just zeroes its handle.
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          LanveVanPINVOKE.delete_Grab_Device_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public SWIGTYPE_p_ZENBEREN__Stream_Grab_Device stream_grab {
    set {
      // A null value reaches native code as a zero pointer, because getCPtr maps null to
      // IntPtr.Zero.
      LanveVanPINVOKE.Grab_Device_t_stream_grab_set(swigCPtr, SWIGTYPE_p_ZENBEREN__Stream_Grab_Device.getCPtr(value));
    } 
    get {
      IntPtr cPtr = LanveVanPINVOKE.Grab_Device_t_stream_grab_get(swigCPtr);
      // A zero pointer gives null. Otherwise the wrapper does not own the pointee, so disposing it
      // frees nothing.
      SWIGTYPE_p_ZENBEREN__Stream_Grab_Device ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_ZENBEREN__Stream_Grab_Device(cPtr, false);
      return ret;
    } 
  }

  public SWIGTYPE_p_ZENBEREN__Event_Grab_Device event_grab {
    set {
      LanveVanPINVOKE.Grab_Device_t_event_grab_set(swigCPtr, SWIGTYPE_p_ZENBEREN__Event_Grab_Device.getCPtr(value));
    } 
    get {
      IntPtr cPtr = LanveVanPINVOKE.Grab_Device_t_event_grab_get(swigCPtr);
      SWIGTYPE_p_ZENBEREN__Event_Grab_Device ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_ZENBEREN__Event_Grab_Device(cPtr, false);
      return ret;
    } 
  }

  public Grab_Device_t() : this(LanveVanPINVOKE.new_Grab_Device_t(), true) {
  }

}

}
