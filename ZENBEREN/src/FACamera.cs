/*
 * Wraps a native camera object reached through LanveVanPINVOKE: each public method forwards the
 * stored handle and its arguments to one native entry point and returns that result. Both public
 * constructors create a native camera that this wrapper owns, and Dispose, called directly or from
 * the finalizer, deletes it only while it is still owned. Some calls check SWIGPendingException
 * afterwards and rethrow an error recorded by native code. Accessors for the node map, chunk nodes
 * and device wrap what they get without ownership and return null for a zero pointer.
 */
namespace ZENBEREN {
    using System;
    using System.Runtime.InteropServices;

    public class FACamera : IDisposable {
        /// <summary>
        /// Native pointer paired with this wrapper; HandleRef keeps the wrapper from being
        /// collected while a native call that received it is still running. It is reset to zero
        /// once disposed.
        /// </summary>
        private HandleRef swigCPtr;
        /// <summary>
        /// True while this wrapper is responsible for deleting the native camera; protected so
        /// subclasses can read and clear it in their own Dispose.
        /// </summary>
        protected bool swigCMemOwn;

        /// <summary>
        /// Wraps an existing pointer as is; cMemoryOwn decides whether Dispose later passes it to
        /// delete_FACamera.
        /// </summary>
        internal FACamera(IntPtr cPtr, bool cMemoryOwn) {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(FACamera obj) {
            // A null wrapper maps to a zero handle, so native code receives a null pointer instead
            // of this method dereferencing null.
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        ~FACamera() {
            // Finalizer path: the native camera is deleted here only if it is still owned and
            // Dispose has not already zeroed the handle.
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            // Dispose has already released or detached the native object, so the finalizer need
            // not run.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            // Locking the wrapper keeps a direct Dispose and the finalizer, or two threads, from
            // deleting the same pointer twice.
            lock(this) {
                if(swigCPtr.Handle != IntPtr.Zero) {
                    if (swigCMemOwn) {
                        // The flag is cleared before the delete call, so no later Dispose can
                        // reach delete_FACamera for this pointer again.
                        swigCMemOwn = false;
                        LanveVanPINVOKE.delete_FACamera(swigCPtr);
                    }
                    // Zeroing the handle makes later Dispose calls do nothing; any method called
                    // after this passes a zero handle to native code.
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
            }
        }

        /// <summary>
        /// The new native camera is stored with ownership set, so this wrapper deletes it on
        /// Dispose.
        /// </summary>
        public FACamera() : this(LanveVanPINVOKE.new_FACamera__SWIG_0(), true) {
        }

        public FACamera(IFADevice d) : this(LanveVanPINVOKE.new_FACamera__SWIG_1(IFADevice.getCPtr(d)), true) {
        }

        public FADeviceInfo GetDeviceInfo() {
            // Wrapped with ownership, so disposing the returned FADeviceInfo deletes its native
            // object; FADevice.GetDeviceInfo returns a non-owning wrapper instead.
            return new FADeviceInfo(LanveVanPINVOKE.FACamera_GetDeviceInfo(swigCPtr), true);
        }

        public void Open() {
            LanveVanPINVOKE.FACamera_Open(swigCPtr);
        }

        public bool IsOpen() {
            return LanveVanPINVOKE.FACamera_IsOpen(swigCPtr);
        }

        public void Close() {
            LanveVanPINVOKE.FACamera_Close(swigCPtr);
        }

        public int SaveXML(string fn) {
            return LanveVanPINVOKE.FACamera_SaveXML(swigCPtr, fn);
        }

        public void StartGrabbing() {
            LanveVanPINVOKE.FACamera_StartGrabbing(swigCPtr);
        }

        public void StopGrabbing() {
            LanveVanPINVOKE.FACamera_StopGrabbing(swigCPtr);
        }

        public bool IsGrabbing() {
            return LanveVanPINVOKE.FACamera_IsGrabbing(swigCPtr);
        }

        public bool RetrieveGrabResult(ulong usec, FAGrabResultPtr result) {
            bool ret = LanveVanPINVOKE.FACamera_RetrieveGrabResult(swigCPtr, usec, FAGrabResultPtr.getCPtr(result));
            // An error recorded by native code during the call is thrown here, and ret is then
            // never returned.
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public bool IsCameraDeviceRemoved() {
            return LanveVanPINVOKE.FACamera_IsCameraDeviceRemoved(swigCPtr);
        }

        public SWIGTYPE_p_GenApi__INodeMap GetNodeMap() {
            IntPtr cPtr = LanveVanPINVOKE.FACamera_GetNodeMap(swigCPtr);
            // A zero pointer gives null; otherwise the wrapper is built with ownership false, and
            // a new one is made on each call.
            return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_GenApi__INodeMap(cPtr, false);
        }

        public SWIGTYPE_p_GenApi__IBoolean ChunkModeActive() {
            IntPtr cPtr = LanveVanPINVOKE.FACamera_ChunkModeActive(swigCPtr);
            return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_GenApi__IBoolean(cPtr, false);
        }

        public SWIGTYPE_p_GenApi__IBoolean ChunkEnable() {
            IntPtr cPtr = LanveVanPINVOKE.FACamera_ChunkEnable(swigCPtr);
            return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_GenApi__IBoolean(cPtr, false);
        }

        public SWIGTYPE_p_GenApi__IEnumeration ChunkSelector() {
            IntPtr cPtr = LanveVanPINVOKE.FACamera_ChunkSelector(swigCPtr);
            return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_GenApi__IEnumeration(cPtr, false);
        }

        public bool IsGigE() {
            return LanveVanPINVOKE.FACamera_IsGigE(swigCPtr);
        }

        public bool IsUsb() {
            return LanveVanPINVOKE.FACamera_IsUsb(swigCPtr);
        }

        public int Upgrade(SWIGTYPE_p_void pBuffer, long sz) {
            return LanveVanPINVOKE.FACamera_Upgrade(swigCPtr, SWIGTYPE_p_void.getCPtr(pBuffer), sz);
        }

        public IFADevice GetDevice() {
            IntPtr cPtr = LanveVanPINVOKE.FACamera_GetDevice(swigCPtr);
            // Same non-owning wrap as GetNodeMap, here for the device behind this camera.
            return (cPtr == IntPtr.Zero) ? null : new IFADevice(cPtr, false);
        }

        public bool WaitForFrameTriggerReady(uint ms) {
            return LanveVanPINVOKE.FACamera_WaitForFrameTriggerReady(swigCPtr, ms);
        }

        public bool CanWaitForFrameTriggerReady() {
            return LanveVanPINVOKE.FACamera_CanWaitForFrameTriggerReady(swigCPtr);
        }

        public int RegisterImageEventHandler(ImageEventHandler handler) {
            return LanveVanPINVOKE.FACamera_RegisterImageEventHandler(swigCPtr, ImageEventHandler.getCPtr(handler));
        }

        public int DeregisterImageEventHandler(ImageEventHandler handler) {
            return LanveVanPINVOKE.FACamera_DeregisterImageEventHandler(swigCPtr, ImageEventHandler.getCPtr(handler));
        }

        public int RegisterCameraEventHandler(CameraEventHandler handler, gcstring node_name) {
            // The node name goes to native code by its gcstring pointer; a pending native error is
            // rethrown before the int status is returned.
            int ret = LanveVanPINVOKE.FACamera_RegisterCameraEventHandler(swigCPtr, CameraEventHandler.getCPtr(handler), gcstring.getCPtr(node_name));
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public int DeregisterCameraEventHandler(CameraEventHandler handler, gcstring node_name) {
            int ret = LanveVanPINVOKE.FACamera_DeregisterCameraEventHandler(swigCPtr, CameraEventHandler.getCPtr(handler), gcstring.getCPtr(node_name));
            if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public int RegisterConfigurationHandler(ConfigurationEventHandler handler) {
            return LanveVanPINVOKE.FACamera_RegisterConfigurationHandler(swigCPtr, ConfigurationEventHandler.getCPtr(handler));
        }

        public int DeregisterConfigurationHandler(ConfigurationEventHandler handler) {
            return LanveVanPINVOKE.FACamera_DeregisterConfigurationHandler(swigCPtr, ConfigurationEventHandler.getCPtr(handler));
        }
    }
}
