/*
 * Mirrors a native structure field by field: three strings, a pointer to unsigned bytes, an int
 * timeout_ms and a set of uint fields. No value is cached in managed code. Every property read or
 * write calls the matching getter or setter in LanveVanPINVOKE on the struct behind swigCPtr. The
 * public constructor allocates that struct and owns it, so Dispose or the finalizer deletes it.
 */
using System;
using System.Runtime.InteropServices;

namespace ZENBEREN {

public class gige_dev_info_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal gige_dev_info_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(gige_dev_info_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~gige_dev_info_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // Only an owning wrapper deletes the struct. A wrapper built with cMemoryOwn false just
      // drops its pointer and leaves the native memory to its owner.
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          LanveVanPINVOKE.delete_gige_dev_info_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public string src_iface {
    set {
      // The string is marshalled to or from native code on every access, so two reads cross into
      // native code twice.
      LanveVanPINVOKE.gige_dev_info_t_src_iface_set(swigCPtr, value);
    } 
    get {
      string ret = LanveVanPINVOKE.gige_dev_info_t_src_iface_get(swigCPtr);
      return ret;
    } 
  }

  public string src_ip {
    set {
      LanveVanPINVOKE.gige_dev_info_t_src_ip_set(swigCPtr, value);
    } 
    get {
      string ret = LanveVanPINVOKE.gige_dev_info_t_src_ip_get(swigCPtr);
      return ret;
    } 
  }

  public string dst_ip {
    set {
      LanveVanPINVOKE.gige_dev_info_t_dst_ip_set(swigCPtr, value);
    } 
    get {
      string ret = LanveVanPINVOKE.gige_dev_info_t_dst_ip_get(swigCPtr);
      return ret;
    } 
  }

  /// <summary>
  /// The getter returns a wrapper that does not own the native pointer, or null when that pointer
  /// is zero. The setter passes a zero pointer for null.
  /// </summary>
  public SWIGTYPE_p_unsigned_char mac {
    set {
      LanveVanPINVOKE.gige_dev_info_t_mac_set(swigCPtr, SWIGTYPE_p_unsigned_char.getCPtr(value));
    } 
    get {
      IntPtr cPtr = LanveVanPINVOKE.gige_dev_info_t_mac_get(swigCPtr);
      SWIGTYPE_p_unsigned_char ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_unsigned_char(cPtr, false);
      return ret;
    } 
  }

  public int timeout_ms {
    set {
      // No managed range check is done; the int, negative or zero included, goes to native code as
      // given.
      LanveVanPINVOKE.gige_dev_info_t_timeout_ms_set(swigCPtr, value);
    } 
    get {
      int ret = LanveVanPINVOKE.gige_dev_info_t_timeout_ms_get(swigCPtr);
      return ret;
    } 
  }

  public uint EI {
    set {
      // EI and the uint fields after it are passed through as raw 32-bit values with no managed
      // validation.
      LanveVanPINVOKE.gige_dev_info_t_EI_set(swigCPtr, value);
    } 
    get {
      uint ret = LanveVanPINVOKE.gige_dev_info_t_EI_get(swigCPtr);
      return ret;
    } 
  }

  public uint persistent_ip_support {
    set {
      LanveVanPINVOKE.gige_dev_info_t_persistent_ip_support_set(swigCPtr, value);
    } 
    get {
      uint ret = LanveVanPINVOKE.gige_dev_info_t_persistent_ip_support_get(swigCPtr);
      return ret;
    } 
  }

  public uint persistent_ip_active {
    set {
      LanveVanPINVOKE.gige_dev_info_t_persistent_ip_active_set(swigCPtr, value);
    } 
    get {
      uint ret = LanveVanPINVOKE.gige_dev_info_t_persistent_ip_active_get(swigCPtr);
      return ret;
    } 
  }

  public uint auto_ip_support {
    set {
      LanveVanPINVOKE.gige_dev_info_t_auto_ip_support_set(swigCPtr, value);
    } 
    get {
      uint ret = LanveVanPINVOKE.gige_dev_info_t_auto_ip_support_get(swigCPtr);
      return ret;
    } 
  }

  public uint auto_ip_active {
    set {
      LanveVanPINVOKE.gige_dev_info_t_auto_ip_active_set(swigCPtr, value);
    } 
    get {
      uint ret = LanveVanPINVOKE.gige_dev_info_t_auto_ip_active_get(swigCPtr);
      return ret;
    } 
  }

  public uint dhcp_support {
    set {
      LanveVanPINVOKE.gige_dev_info_t_dhcp_support_set(swigCPtr, value);
    } 
    get {
      uint ret = LanveVanPINVOKE.gige_dev_info_t_dhcp_support_get(swigCPtr);
      return ret;
    } 
  }

  public uint dhcp_active {
    set {
      LanveVanPINVOKE.gige_dev_info_t_dhcp_active_set(swigCPtr, value);
    } 
    get {
      uint ret = LanveVanPINVOKE.gige_dev_info_t_dhcp_active_get(swigCPtr);
      return ret;
    } 
  }

  public uint reserved {
    set {
      LanveVanPINVOKE.gige_dev_info_t_reserved_set(swigCPtr, value);
    } 
    get {
      uint ret = LanveVanPINVOKE.gige_dev_info_t_reserved_get(swigCPtr);
      return ret;
    } 
  }

  public gige_dev_info_t() : this(LanveVanPINVOKE.new_gige_dev_info_t(), true) {
  }
}

}
