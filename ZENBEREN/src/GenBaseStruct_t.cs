/*
 * Wraps a native object built from a GENICAM_DEVICE_TYPE. The public constructor has
 * LanveVanPINVOKE allocate the object and takes ownership of it. GetType reads the type back, and
 * Dispose or the finalizer frees the object at most once.
 */
namespace ZENBEREN {
    using System;
    using System.Runtime.InteropServices;

    public class GenBaseStruct_t : IDisposable {
        private HandleRef swigCPtr;
        protected bool swigCMemOwn;

        internal GenBaseStruct_t(IntPtr cPtr, bool cMemoryOwn) {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(GenBaseStruct_t obj) {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        ~GenBaseStruct_t() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            lock(this) {
                if(swigCPtr.Handle != IntPtr.Zero) {
                    if (swigCMemOwn) {
                        swigCMemOwn = false;
                        LanveVanPINVOKE.delete_GenBaseStruct_t(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
            }
        }

        public GenBaseStruct_t(GENICAM_DEVICE_TYPE type) : this(LanveVanPINVOKE.new_GenBaseStruct_t((int)type), true) {
        }

        /// <summary>
        /// This hides object.GetType instead of overriding it. Through an object-typed reference
        /// the call returns System.Type, not the device type.
        /// </summary>
        public GENICAM_DEVICE_TYPE GetType() {
            return (GENICAM_DEVICE_TYPE)LanveVanPINVOKE.GenBaseStruct_t_GetType(swigCPtr);
        }
    }
}
