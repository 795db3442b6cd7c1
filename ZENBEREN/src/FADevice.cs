/*
 * Wraps a native device object and implements the IFADevice members by forwarding each call, with
 * its own handle, to a FADevice_* entry point in LanveVanPINVOKE. The class keeps two pointers:
 * its own swigCPtr for the derived native type, and an upcast pointer handed to the IFADevice base
 * constructor. Dispose deletes through delete_FADevice when owned and then always calls
 * base.Dispose. A few calls, such as RetrieveResult, SetDeviceInfo and the camera-event
 * registrations, rethrow a native error recorded during the call.
 */
namespace ZENBEREN {
    using System;
    using System.Runtime.InteropServices;

    public class FADevice : IFADevice {
        /// <summary>
        /// Pointer to the native object as the derived type, kept apart from the upcast pointer the
        /// base class stores, so each class passes its native functions the pointer form they take.
        /// </summary>
        private HandleRef swigCPtr;

        /// <summary>
        /// FADevice_SWIGUpcast converts the pointer for the base before this class keeps the
        /// original; cMemoryOwn goes to the base, whose swigCMemOwn field this class reads and
        /// clears in Dispose.
        /// </summary>
        internal FADevice(IntPtr cPtr, bool cMemoryOwn) : base(LanveVanPINVOKE.FADevice_SWIGUpcast(cPtr), cMemoryOwn) {
            swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(FADevice obj) {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        protected override void Dispose(bool disposing) {
            lock(this) {
                if(swigCPtr.Handle != IntPtr.Zero) {
                    // swigCMemOwn belongs to the base class; it is cleared here before
                    // base.Dispose runs under the same lock, so deletion goes through
                    // delete_FADevice with the derived pointer.
                    if (swigCMemOwn) {
                        swigCMemOwn = false;
                        LanveVanPINVOKE.delete_FADevice(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
                // Called whether or not this class's handle was already zero, so disposal always
                // reaches the base class.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Creates a new native device from the description struct's pointer and takes ownership of
        /// it.
        /// </summary>
        public FADevice(GenBaseStruct_t dev_info) : this(LanveVanPINVOKE.new_FADevice(GenBaseStruct_t.getCPtr(dev_info)), true) {
        }

        /// <summary>
        /// Each override is also reached through an IFADevice reference and forwards to the
        /// FADevice_* entry point with the derived pointer.
        /// </summary>
        public override bool isValid() {
            return LanveVanPINVOKE.FADevice_isValid(swigCPtr);
        }

        public override int Open() {
            return LanveVanPINVOKE.FADevice_Open(swigCPtr);
        }

        public override int Close() {
            return LanveVanPINVOKE.FADevice_Close(swigCPtr);
        }

        public override int SaveXML(string fn) {
            return LanveVanPINVOKE.FADevice_SaveXML(swigCPtr, fn);
        }

        public override int Read(SWIGTYPE_p_void buffer, long addr, long sz) {
            return LanveVanPINVOKE.FADevice_Read(swigCPtr, SWIGTYPE_p_void.getCPtr(buffer), addr, sz);
        }

        public override int Write(SWIGTYPE_p_void buffer, long addr, long sz) {
            return LanveVanPINVOKE.FADevice_Write(swigCPtr, SWIGTYPE_p_void.getCPtr(buffer), addr, sz);
        }

        public override bool IsGrabbing() {
            return LanveVanPINVOKE.FADevice_IsGrabbing(swigCPtr);
        }

        public override int StartGrabbing() {
            return LanveVanPINVOKE.FADevice_StartGrabbing(swigCPtr);
        }

        public override int StopGrabbing() {
            return LanveVanPINVOKE.FADevice_StopGrabbing(swigCPtr);
        }

        public int GetCrabDataInInfo(dev_data_info_t info) {
            // info is passed by its native pointer, and the native int result is returned
            // unchanged, as in GetGrabDataOutInfo below.
            return LanveVanPINVOKE.FADevice_GetCrabDataInInfo(swigCPtr, dev_data_info_t.getCPtr(info));
        }

        public int GetGrabDataOutInfo(dev_data_info_t info) {
            return LanveVanPINVOKE.FADevice_GetGrabDataOutInfo(swigCPtr, dev_data_info_t.getCPtr(info));
        }

        public override bool RetrieveResult(ulong usec, FAGrabResultPtr ptrGrabResult) {
            bool ret = LanveVanPINVOKE.FADevice_RetrieveResult(swigCPtr, usec, FAGrabResultPtr.getCPtr(ptrGrabResult));
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public override bool IsCameraDeviceRemoved() {
            return LanveVanPINVOKE.FADevice_IsCameraDeviceRemoved(swigCPtr);
        }

        public FADeviceBase BaseDeviceGet() {
            IntPtr cPtr = LanveVanPINVOKE.FADevice_BaseDeviceGet(swigCPtr);
            // Non-owning wrapper; the FADeviceBase constructor upcasts this pointer again for its
            // IDeviceBase base.
            return (cPtr == IntPtr.Zero) ? null : new FADeviceBase(cPtr, false);
        }

        public override FADeviceInfo GetDeviceInfo() {
            // Built with ownership false, unlike FACamera.GetDeviceInfo, so disposing the result
            // never calls delete_FADeviceInfo on this device's info.
            return new FADeviceInfo(LanveVanPINVOKE.FADevice_GetDeviceInfo(swigCPtr), false);
        }

        public override void SetDeviceInfo(FADeviceInfo d) {
            LanveVanPINVOKE.FADevice_SetDeviceInfo(swigCPtr, FADeviceInfo.getCPtr(d));
            // A native error raised while storing d is thrown here; with no return value, this is
            // the only failure signal the method gives.
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
        }

        public override SWIGTYPE_p_GenApi__INodeMap GetNodeMap() {
            IntPtr cPtr = LanveVanPINVOKE.FADevice_GetNodeMap(swigCPtr);
            return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_GenApi__INodeMap(cPtr, false);
        }

        public override int RegisterImageEventHandler(ImageEventHandler handler) {
            return LanveVanPINVOKE.FADevice_RegisterImageEventHandler(swigCPtr, ImageEventHandler.getCPtr(handler));
        }

        public override int DeregisterImageEventHandler(ImageEventHandler handler) {
            return LanveVanPINVOKE.FADevice_DeregisterImageEventHandler(swigCPtr, ImageEventHandler.getCPtr(handler));
        }

        public void OnImageGrabbed(SWIGTYPE_p_ZENBEREN__stream_grab_hdr_t ptr) {
            // Not an override: it is reached only through an FADevice reference and passes the
            // header pointer straight to native code.
            LanveVanPINVOKE.FADevice_OnImageGrabbed(swigCPtr, SWIGTYPE_p_ZENBEREN__stream_grab_hdr_t.getCPtr(ptr));
        }

        public override int RegisterCameraEventHandler(CameraEventHandler arg0, gcstring node_name) {
            // The handler and node name go by native pointer; a pending native error is rethrown
            // before the int status is returned.
            int ret = LanveVanPINVOKE.FADevice_RegisterCameraEventHandler(swigCPtr, CameraEventHandler.getCPtr(arg0), gcstring.getCPtr(node_name));
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public override int DeregisterCameraEventHandler(CameraEventHandler arg0, gcstring node_name) {
            int ret = LanveVanPINVOKE.FADevice_DeregisterCameraEventHandler(swigCPtr, CameraEventHandler.getCPtr(arg0), gcstring.getCPtr(node_name));
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }
    }
}
