/*
 * Wraps a native device-information record; both public constructors create one this wrapper owns,
 * and Dispose or finalization deletes it while owned. Its members come in groups per field: a
 * getter returning a new gcstring, a Set method taking a gcstring and returning the native int
 * status, and for most fields an availability query. Boolean queries for IP configuration modes
 * follow. Every Set method checks SWIGPendingException and rethrows a native error, while getters
 * and queries do not. The cam_param property exposes a cam_dev_info_u through a non-owning
 * wrapper.
 */
namespace ZENBEREN {
    using System;
    using System.Runtime.InteropServices;

    public class FADeviceInfo : IDisposable {
        /// <summary>
        /// Native pointer paired with this wrapper through HandleRef, so the wrapper stays alive
        /// during each native call; zero after Dispose.
        /// </summary>
        private HandleRef swigCPtr;
        /// <summary>
        /// True while this wrapper must delete the record; FADevice.GetDeviceInfo creates instances
        /// with it false, so those are never deleted here.
        /// </summary>
        protected bool swigCMemOwn;

        internal FADeviceInfo(IntPtr cPtr, bool cMemoryOwn) {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(FADeviceInfo obj) {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        ~FADeviceInfo() {
            // Finalizer path; a record already disposed, or never owned, is not deleted again.
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            // Dispose has already handled the native record, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            // The lock keeps a direct Dispose and the finalizer, or two threads, from deleting the
            // same record twice.
            lock(this) {
                if(swigCPtr.Handle != IntPtr.Zero) {
                    if (swigCMemOwn) {
                        // Cleared before delete_FADeviceInfo so a repeated Dispose cannot delete
                        // the record again.
                        swigCMemOwn = false;
                        LanveVanPINVOKE.delete_FADeviceInfo(swigCPtr);
                    }
                    // Later Dispose calls do nothing, and any method called afterwards passes a
                    // zero handle to native code.
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
            }
        }

        public FADeviceInfo() : this(LanveVanPINVOKE.new_FADeviceInfo__SWIG_0(), true) {
        }

        /// <summary>
        /// Builds a new owned record from arg0's native pointer, which is zero when arg0 is null.
        /// </summary>
        public FADeviceInfo(FADeviceInfo arg0) : this(LanveVanPINVOKE.new_FADeviceInfo__SWIG_1(FADeviceInfo.getCPtr(arg0)), true) {
            // This check runs only after the chained constructor has stored the new pointer with
            // ownership set.
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
        }

        public cam_dev_info_u cam_param {
            set {
                // Passes the value's native pointer, zero for null; unlike the Set methods, no
                // pending-exception check follows.
                LanveVanPINVOKE.FADeviceInfo_cam_param_set(swigCPtr, cam_dev_info_u.getCPtr(value));
            } 
            get {
                IntPtr cPtr = LanveVanPINVOKE.FADeviceInfo_cam_param_get(swigCPtr);
                // A zero pointer gives null; otherwise each get returns a new wrapper built with
                // ownership false.
                return (cPtr == IntPtr.Zero) ? null : new cam_dev_info_u(cPtr, false);
            } 
        }

        public gcstring GetSerialNumber() {
            // Each call returns a separate gcstring constructed with ownership set, unlike the
            // non-owning cam_param wrapper; the other getters in this class do the same.
            return new gcstring(LanveVanPINVOKE.FADeviceInfo_GetSerialNumber(swigCPtr), true);
        }

        public int SetSerialNumber(gcstring SerialNumberValue) {
            // The value goes by its gcstring pointer; a pending native error is thrown before the
            // int status can be returned.
            int ret = LanveVanPINVOKE.FADeviceInfo_SetSerialNumber(swigCPtr, gcstring.getCPtr(SerialNumberValue));
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        /// <summary>
        /// Availability queries exist for serial number, user-defined name, model name, device
        /// version, MAC address, default gateway, subnet mask and interface; device class, friendly
        /// name, vendor name and IP address have none in this class.
        /// </summary>
        public bool IsSerialNumberAvailable() {
            return LanveVanPINVOKE.FADeviceInfo_IsSerialNumberAvailable(swigCPtr);
        }

        public gcstring GetUserDefinedName() {
            return new gcstring(LanveVanPINVOKE.FADeviceInfo_GetUserDefinedName(swigCPtr), true);
        }

        public int SetUserDefinedName(gcstring UserDefinedNameValue) {
            int ret = LanveVanPINVOKE.FADeviceInfo_SetUserDefinedName(swigCPtr, gcstring.getCPtr(UserDefinedNameValue));
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public bool IsUserDefinedNameAvailable() {
            return LanveVanPINVOKE.FADeviceInfo_IsUserDefinedNameAvailable(swigCPtr);
        }

        public gcstring GetModelName() {
            return new gcstring(LanveVanPINVOKE.FADeviceInfo_GetModelName(swigCPtr), true);
        }

        public int SetModelName(gcstring ModelNameValue) {
            int ret = LanveVanPINVOKE.FADeviceInfo_SetModelName(swigCPtr, gcstring.getCPtr(ModelNameValue));
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public bool IsModelNameAvailable() {
            return LanveVanPINVOKE.FADeviceInfo_IsModelNameAvailable(swigCPtr);
        }

        public gcstring GetDeviceVersion() {
            return new gcstring(LanveVanPINVOKE.FADeviceInfo_GetDeviceVersion(swigCPtr), true);
        }

        public int SetDeviceVersion(gcstring DeviceVersionValue) {
            int ret = LanveVanPINVOKE.FADeviceInfo_SetDeviceVersion(swigCPtr, gcstring.getCPtr(DeviceVersionValue));
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public bool IsDeviceVersionAvailable() {
            return LanveVanPINVOKE.FADeviceInfo_IsDeviceVersionAvailable(swigCPtr);
        }

        public gcstring GetDeviceClass() {
            // DeviceClass has no Is...Available query, so callers get only the getter's result and
            // the setter's status.
            return new gcstring(LanveVanPINVOKE.FADeviceInfo_GetDeviceClass(swigCPtr), true);
        }

        public int SetDeviceClass(gcstring DeviceClassValue) {
            int ret = LanveVanPINVOKE.FADeviceInfo_SetDeviceClass(swigCPtr, gcstring.getCPtr(DeviceClassValue));
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public gcstring GetFriendlyName() {
            return new gcstring(LanveVanPINVOKE.FADeviceInfo_GetFriendlyName(swigCPtr), true);
        }

        public int SetFriendlyName(gcstring FriendlyNameValue) {
            int ret = LanveVanPINVOKE.FADeviceInfo_SetFriendlyName(swigCPtr, gcstring.getCPtr(FriendlyNameValue));
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public gcstring GetVendorName() {
            return new gcstring(LanveVanPINVOKE.FADeviceInfo_GetVendorName(swigCPtr), true);
        }

        public int SetVendorName(gcstring VendorNameValue) {
            int ret = LanveVanPINVOKE.FADeviceInfo_SetVendorName(swigCPtr, gcstring.getCPtr(VendorNameValue));
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public gcstring GetMacAddress() {
            return new gcstring(LanveVanPINVOKE.FADeviceInfo_GetMacAddress(swigCPtr), true);
        }

        public int SetMacAddress(gcstring MacAddressValue) {
            int ret = LanveVanPINVOKE.FADeviceInfo_SetMacAddress(swigCPtr, gcstring.getCPtr(MacAddressValue));
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public bool IsMacAddressAvailable() {
            return LanveVanPINVOKE.FADeviceInfo_IsMacAddressAvailable(swigCPtr);
        }

        public gcstring GetIpAddress() {
            return new gcstring(LanveVanPINVOKE.FADeviceInfo_GetIpAddress(swigCPtr), true);
        }

        public int SetIpAddress(gcstring IpAddressValue) {
            // Same pattern as the other Set methods: the int status is returned only when no
            // native error is pending.
            int ret = LanveVanPINVOKE.FADeviceInfo_SetIpAddress(swigCPtr, gcstring.getCPtr(IpAddressValue));
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public gcstring GetDefaultGateway() {
            return new gcstring(LanveVanPINVOKE.FADeviceInfo_GetDefaultGateway(swigCPtr), true);
        }

        public int SetDefaultGateway(gcstring DefaultGatewayValue) {
            int ret = LanveVanPINVOKE.FADeviceInfo_SetDefaultGateway(swigCPtr, gcstring.getCPtr(DefaultGatewayValue));
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public bool IsDefaultGatewayAvailable() {
            return LanveVanPINVOKE.FADeviceInfo_IsDefaultGatewayAvailable(swigCPtr);
        }

        public gcstring GetSubnetMask() {
            return new gcstring(LanveVanPINVOKE.FADeviceInfo_GetSubnetMask(swigCPtr), true);
        }

        public int SetSubnetMask(gcstring SubnetMaskValue) {
            int ret = LanveVanPINVOKE.FADeviceInfo_SetSubnetMask(swigCPtr, gcstring.getCPtr(SubnetMaskValue));
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public bool IsSubnetMaskAvailable() {
            return LanveVanPINVOKE.FADeviceInfo_IsSubnetMaskAvailable(swigCPtr);
        }

        public gcstring GetInterface() {
            return new gcstring(LanveVanPINVOKE.FADeviceInfo_GetInterface(swigCPtr), true);
        }

        public int SetInterface(gcstring InterfaceValue) {
            int ret = LanveVanPINVOKE.FADeviceInfo_SetInterface(swigCPtr, gcstring.getCPtr(InterfaceValue));
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public bool IsInterfaceAvailable() {
            return LanveVanPINVOKE.FADeviceInfo_IsInterfaceAvailable(swigCPtr);
        }

        /// <summary>
        /// Three Active and three Supported queries cover persistent IP, DHCP and auto IP, each a
        /// direct native boolean with no exception check.
        /// </summary>
        public bool IsPersistentIpActive() {
            return LanveVanPINVOKE.FADeviceInfo_IsPersistentIpActive(swigCPtr);
        }

        public bool IsDhcpActive() {
            return LanveVanPINVOKE.FADeviceInfo_IsDhcpActive(swigCPtr);
        }

        public bool IsAutoIpActive() {
            return LanveVanPINVOKE.FADeviceInfo_IsAutoIpActive(swigCPtr);
        }

        public bool IsPersistentIpSupported() {
            return LanveVanPINVOKE.FADeviceInfo_IsPersistentIpSupported(swigCPtr);
        }

        public bool IsDhcpSupported() {
            return LanveVanPINVOKE.FADeviceInfo_IsDhcpSupported(swigCPtr);
        }

        public bool IsAutoIpSupported() {
            return LanveVanPINVOKE.FADeviceInfo_IsAutoIpSupported(swigCPtr);
        }
    }
}
