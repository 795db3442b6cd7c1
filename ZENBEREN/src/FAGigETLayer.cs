/*
 * Wraps a native transport-layer object derived from FATLayerBase and exposes
 * network-configuration calls keyed by a MAC address, with addresses passed as gcstring values.
 * Each call forwards the handle and strings to LanveVanPINVOKE, rethrows any pending interop
 * exception, and returns nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace ZENBEREN {

public class FAGigETLayer : FATLayerBase {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base class receives the pointer after the upcast call has converted it to the base type.
  /// This class keeps the original pointer for its own native calls.
  /// </summary>
  internal FAGigETLayer(IntPtr cPtr, bool cMemoryOwn) : base(LanveVanPINVOKE.FAGigETLayer_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(FAGigETLayer obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Deletes the derived native object at most once and clears the inherited ownership flag first,
  /// then always calls base.Dispose inside the same lock, even when the handle was already zero.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          LanveVanPINVOKE.delete_FAGigETLayer(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public FAGigETLayer() : this(LanveVanPINVOKE.new_FAGigETLayer(), true) {
  }

  public void ForceIp(gcstring mac_address, gcstring ip_address, gcstring sub_netmask, gcstring default_gateway) {
    LanveVanPINVOKE.FAGigETLayer_ForceIp(swigCPtr, gcstring.getCPtr(mac_address), gcstring.getCPtr(ip_address), gcstring.getCPtr(sub_netmask), gcstring.getCPtr(default_gateway));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public void RestartIpConfiguration(gcstring mac_address) {
    LanveVanPINVOKE.FAGigETLayer_RestartIpConfiguration(swigCPtr, gcstring.getCPtr(mac_address));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public void BroadcastIpConfiguration(gcstring mac_address, bool enable_persistent_ip, bool enable_dhcp, gcstring ip_address, gcstring sub_netmask, gcstring default_gateway) {
    LanveVanPINVOKE.FAGigETLayer_BroadcastIpConfiguration(swigCPtr, gcstring.getCPtr(mac_address), enable_persistent_ip, enable_dhcp, gcstring.getCPtr(ip_address), gcstring.getCPtr(sub_netmask), gcstring.getCPtr(default_gateway));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
