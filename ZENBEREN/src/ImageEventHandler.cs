/*
 * Lets managed code receive image events from native code: a subclass overrides
 * OnImageEventHandlerRegistered, OnImageEventHandlerDeregistered or OnImageGrabbed. The public
 * constructor creates an owned native handler and then connects it. Reflection finds which of the
 * three methods the runtime type overrides, a delegate is built for each one found, and the
 * delegates are handed to native code. Native callbacks arrive as raw pointers in the
 * SwigDirectorMethod methods, which wrap them without ownership and call the virtual method.
 */
using System;
using System.Runtime.InteropServices;

namespace ZENBEREN {

public class ImageEventHandler : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ImageEventHandler(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ImageEventHandler obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ImageEventHandler() {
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
          LanveVanPINVOKE.delete_ImageEventHandler(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public virtual void OnImageEventHandlerRegistered(FACamera arg0) {
    // If a subclass overrides this method, the Explicit native entry is used, which is the path
    // taken when an override calls base. Otherwise the ordinary entry is used. A pending native
    // exception is rethrown afterwards.
    if (SwigDerivedClassHasMethod("OnImageEventHandlerRegistered", swigMethodTypes0)) LanveVanPINVOKE.ImageEventHandler_OnImageEventHandlerRegisteredSwigExplicitImageEventHandler(swigCPtr, FACamera.getCPtr(arg0)); else LanveVanPINVOKE.ImageEventHandler_OnImageEventHandlerRegistered(swigCPtr, FACamera.getCPtr(arg0));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void OnImageEventHandlerDeregistered(FACamera arg0) {
    if (SwigDerivedClassHasMethod("OnImageEventHandlerDeregistered", swigMethodTypes1)) LanveVanPINVOKE.ImageEventHandler_OnImageEventHandlerDeregisteredSwigExplicitImageEventHandler(swigCPtr, FACamera.getCPtr(arg0)); else LanveVanPINVOKE.ImageEventHandler_OnImageEventHandlerDeregistered(swigCPtr, FACamera.getCPtr(arg0));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void OnImageGrabbed(FAGrabResultPtr arg0) {
    if (SwigDerivedClassHasMethod("OnImageGrabbed", swigMethodTypes2)) LanveVanPINVOKE.ImageEventHandler_OnImageGrabbedSwigExplicitImageEventHandler(swigCPtr, FAGrabResultPtr.getCPtr(arg0)); else LanveVanPINVOKE.ImageEventHandler_OnImageGrabbed(swigCPtr, FAGrabResultPtr.getCPtr(arg0));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public ImageEventHandler() : this(LanveVanPINVOKE.new_ImageEventHandler(), true) {
    // Runs after this(...) has stored swigCPtr, which connecting needs. The internal constructor
    // skips this step, so wrappers built from an existing pointer register no delegates.
    SwigDirectorConnect();
  }

  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("OnImageEventHandlerRegistered", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateImageEventHandler_0(SwigDirectorMethodOnImageEventHandlerRegistered);
    if (SwigDerivedClassHasMethod("OnImageEventHandlerDeregistered", swigMethodTypes1))
      swigDelegate1 = new SwigDelegateImageEventHandler_1(SwigDirectorMethodOnImageEventHandlerDeregistered);
    if (SwigDerivedClassHasMethod("OnImageGrabbed", swigMethodTypes2))
      swigDelegate2 = new SwigDelegateImageEventHandler_2(SwigDirectorMethodOnImageGrabbed);
    // Delegates for methods that are not overridden stay null, and native code receives null for
    // them.
    LanveVanPINVOKE.ImageEventHandler_director_connect(swigCPtr, swigDelegate0, swigDelegate1, swigDelegate2);
  }

  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    // Searches the runtime type, including non-public instance methods, for the name with exactly
    // the parameter types in methodTypes.
    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    // For an overridden virtual, DeclaringType is the overriding subclass. For a plain
    // ImageEventHandler it is the class itself, and a type is not a subclass of itself, so the
    // result is false.
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(ImageEventHandler));
    return hasDerivedMethod;
  }

  private void SwigDirectorMethodOnImageEventHandlerRegistered(IntPtr arg0) {
    // The FACamera does not own the pointer, so disposing it does not delete the camera that
    // native code passed in.
    OnImageEventHandlerRegistered(new FACamera(arg0, false));
  }

  private void SwigDirectorMethodOnImageEventHandlerDeregistered(IntPtr arg0) {
    OnImageEventHandlerDeregistered(new FACamera(arg0, false));
  }

  private void SwigDirectorMethodOnImageGrabbed(IntPtr arg0) {
    // The grab result is wrapped without ownership, like the camera in the other callbacks.
    OnImageGrabbed(new FAGrabResultPtr(arg0, false));
  }

  public delegate void SwigDelegateImageEventHandler_0(IntPtr arg0);
  public delegate void SwigDelegateImageEventHandler_1(IntPtr arg0);
  public delegate void SwigDelegateImageEventHandler_2(IntPtr arg0);

  /// <summary>
  /// These fields keep the delegates reachable while native code holds their function pointers.
  /// Otherwise the garbage collector could reclaim a delegate that native code still calls.
  /// </summary>
  private SwigDelegateImageEventHandler_0 swigDelegate0;
  private SwigDelegateImageEventHandler_1 swigDelegate1;
  private SwigDelegateImageEventHandler_2 swigDelegate2;

  /// <summary>
  /// These are the parameter signatures for the reflection lookups. Each must match its virtual
  /// method's parameters, or GetMethod finds nothing and the override check fails.
  /// </summary>
  private static Type[] swigMethodTypes0 = new Type[]{ typeof(FACamera) };
  private static Type[] swigMethodTypes1 = new Type[]{ typeof(FACamera) };
  private static Type[] swigMethodTypes2 = new Type[]{ typeof(FAGrabResultPtr) };
}

}
