/*
 * Holds a native device-information list by pointer: both public constructors create a new native
 * list owned by this wrapper, one passing a uint argument and one taking none. Beyond creation and
 * getCPtr, the class only manages lifetime, deleting the list under a lock on Dispose or
 * finalization while owned, then zeroing the handle.
 */
namespace ZENBEREN {
    using System;
    using System.Runtime.InteropServices;

    public class FADeviceInfoList : IDisposable {
        private HandleRef swigCPtr;
        protected bool swigCMemOwn;

        internal FADeviceInfoList(IntPtr cPtr, bool cMemoryOwn) {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(FADeviceInfoList obj) {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        ~FADeviceInfoList() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            lock(this) {
                if(swigCPtr.Handle != IntPtr.Zero) {
                    // Ownership is cleared before delete_FADeviceInfoList, so a repeated Dispose
                    // or the finalizer cannot delete the list twice.
                    if (swigCMemOwn) {
                        swigCMemOwn = false;
                        LanveVanPINVOKE.delete_FADeviceInfoList(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
            }
        }

        public FADeviceInfoList(uint arg0) : this(LanveVanPINVOKE.new_FADeviceInfoList__SWIG_0(arg0), true) {
        }

        public FADeviceInfoList() : this(LanveVanPINVOKE.new_FADeviceInfoList__SWIG_1(), true) {
        }
    }
}
