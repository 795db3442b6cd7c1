/*
 * Wraps a native device-base object on top of IDeviceBase, exposing its grab and event devices,
 * node map, event adapter, handler registration and a watchdog flag by forwarding each call with
 * its own handle to LanveVanPINVOKE. As in FADevice, the constructor upcasts the pointer for the
 * base while keeping the original. Dispose deletes through delete_FADeviceBase when owned and then
 * calls base.Dispose. Returned sub-objects are wrapped without ownership, and a zero pointer gives
 * null.
 */
namespace ZENBEREN {
    using System;
    using System.Runtime.InteropServices;

    public class FADeviceBase : IDeviceBase {
        /// <summary>
        /// Pointer as the derived native type, used for every FADeviceBase_* call; the base keeps
        /// its own upcast copy.
        /// </summary>
        private HandleRef swigCPtr;

        internal FADeviceBase(IntPtr cPtr, bool cMemoryOwn) : base(LanveVanPINVOKE.FADeviceBase_SWIGUpcast(cPtr), cMemoryOwn) {
            swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(FADeviceBase obj) {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        protected override void Dispose(bool disposing) {
            lock(this) {
                if(swigCPtr.Handle != IntPtr.Zero) {
                    // swigCMemOwn is the base class's field; it is cleared before
                    // delete_FADeviceBase and before base.Dispose runs.
                    if (swigCMemOwn) {
                        swigCMemOwn = false;
                        LanveVanPINVOKE.delete_FADeviceBase(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Declared with new rather than override: a call through an IDeviceBase reference runs the
        /// base member, and only a call on an FADeviceBase reference reaches this one.
        /// </summary>
        public new int SaveXMLFile(string fn) {
            return LanveVanPINVOKE.FADeviceBase_SaveXMLFile(swigCPtr, fn);
        }

        public SWIGTYPE_p_ZENBEREN__Stream_Grab_Device GetGrabDevice() {
            IntPtr cPtr = LanveVanPINVOKE.FADeviceBase_GetGrabDevice(swigCPtr);
            return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_ZENBEREN__Stream_Grab_Device(cPtr, false);
        }

        public SWIGTYPE_p_ZENBEREN__Event_Grab_Device GetEventGrabber() {
            IntPtr cPtr = LanveVanPINVOKE.FADeviceBase_GetEventGrabber(swigCPtr);
            return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_ZENBEREN__Event_Grab_Device(cPtr, false);
        }

        /// <summary>
        /// Also hides the base GetNodeMap instead of overriding it, so the same dispatch rule
        /// applies.
        /// </summary>
        public new SWIGTYPE_p_GenApi__INodeMap GetNodeMap() {
            IntPtr cPtr = LanveVanPINVOKE.FADeviceBase_GetNodeMap(swigCPtr);
            return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_GenApi__INodeMap(cPtr, false);
        }

        public SWIGTYPE_p_GenApi__CEventAdapter GetEventAdapter() {
            IntPtr cPtr = LanveVanPINVOKE.FADeviceBase_GetEventAdapter(swigCPtr);
            return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_GenApi__CEventAdapter(cPtr, false);
        }

        /// <summary>
        /// The handler is a native function pointer wrapper, not a .NET delegate;
        /// UnRegisterGrabbingHandler takes no argument and clears whatever was registered through
        /// this device.
        /// </summary>
        public int RegisterGrabbingHandler(SWIGTYPE_p_f_q_const__p_ZENBEREN__Stream_Grab_Device_p_bool__int handler) {
            return LanveVanPINVOKE.FADeviceBase_RegisterGrabbingHandler(swigCPtr, SWIGTYPE_p_f_q_const__p_ZENBEREN__Stream_Grab_Device_p_bool__int.getCPtr(handler));
        }

        public int UnRegisterGrabbingHandler() {
            return LanveVanPINVOKE.FADeviceBase_UnRegisterGrabbingHandler(swigCPtr);
        }

        /// <summary>
        /// Same pattern for event handlers, whose native signature also receives the FADeviceBase
        /// pointer.
        /// </summary>
        public int RegisterEventHandler(SWIGTYPE_p_f_q_const__p_ZENBEREN__FADeviceBase_q_const__p_ZENBEREN__Event_Grab_Device_p_bool__int handler) {
            return LanveVanPINVOKE.FADeviceBase_RegisterEventHandler(swigCPtr, SWIGTYPE_p_f_q_const__p_ZENBEREN__FADeviceBase_q_const__p_ZENBEREN__Event_Grab_Device_p_bool__int.getCPtr(handler));
        }

        public int UnRegisterEventHandler() {
            return LanveVanPINVOKE.FADeviceBase_UnRegisterEventHandler(swigCPtr);
        }

        public bool GetWatchdogTargetAlive() {
            return LanveVanPINVOKE.FADeviceBase_GetWatchdogTargetAlive(swigCPtr);
        }

        public void SetWatchdogTargetAlive(bool alive) {
            LanveVanPINVOKE.FADeviceBase_SetWatchdogTargetAlive(swigCPtr, alive);
        }
    }
}
