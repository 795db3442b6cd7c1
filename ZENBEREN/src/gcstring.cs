/*
 * Wraps a native string object, and a wide-character buffer taken from it, behind opaque pointers
 * held in HandleRef fields. Every member forwards that pointer to a static method on
 * LanveVanPINVOKE. An ownership flag set at construction decides whether Dispose or the finalizer
 * deletes the native object: public constructors, substr and w_str create owning wrappers, while
 * append, assign and erase wrap the returned pointer without ownership. Members that take a
 * gcstring argument check LanveVanPINVOKE.SWIGPendingException after the native call and rethrow
 * any pending exception.
 */
using System;
using System.Runtime.InteropServices;

namespace ZENBEREN {

public class gcstring : IDisposable {
  /// <summary>
  /// HandleRef keeps this wrapper reachable until a native call that receives it has returned, so
  /// the finalizer cannot delete the object mid-call.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// When true, Dispose deletes the native object; wrappers built with false never free it.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Takes the raw pointer and ownership flag as given; a zero pointer is not rejected here.
  /// </summary>
  internal gcstring(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle, so passing null to append, find or swap hands the native
  /// side a null pointer; the pending-exception check after those calls is where any native error
  /// surfaces.
  /// </summary>
  internal static HandleRef getCPtr(gcstring obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// The disposing flag is not read in Dispose(bool), so finalization frees exactly as an explicit
  /// Dispose does.
  /// </summary>
  ~gcstring() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// The lock serializes an explicit Dispose against the finalizer. Ownership is cleared before
  /// delete_gcstring, and the handle is zeroed after it, so a second Dispose finds a zero handle
  /// and does nothing, and the native delete runs at most once.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          LanveVanPINVOKE.delete_gcstring(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Each public constructor wraps a freshly created native object with ownership, so it is freed
  /// on Dispose or finalization.
  /// </summary>
  public gcstring() : this(LanveVanPINVOKE.new_gcstring__SWIG_0(), true) {
  }

  public gcstring(string pc) : this(LanveVanPINVOKE.new_gcstring__SWIG_1(pc), true) {
  }

  public gcstring(string pc, uint n) : this(LanveVanPINVOKE.new_gcstring__SWIG_2(pc, n), true) {
  }

  public gcstring(uint count, char ch) : this(LanveVanPINVOKE.new_gcstring__SWIG_3(count, ch), true) {
  }

  /// <summary>
  /// The pending-exception check runs after the base constructor has stored the returned pointer,
  /// so a native failure surfaces as an exception thrown from this constructor.
  /// </summary>
  public gcstring(gcstring str) : this(LanveVanPINVOKE.new_gcstring__SWIG_4(gcstring.getCPtr(str)), true) {
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The result does not own its pointer, so disposing it never deletes native memory; lifetime
  /// stays with whichever wrapper owns that object.
  /// </summary>
  public virtual gcstring append(gcstring str) {
    gcstring ret = new gcstring(LanveVanPINVOKE.gcstring_append__SWIG_0(swigCPtr, gcstring.getCPtr(str)), false);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Unlike the gcstring overloads, the char and string overloads do not check for a pending
  /// exception.
  /// </summary>
  public virtual gcstring append(uint count, char ch) {
    return new gcstring(LanveVanPINVOKE.gcstring_append__SWIG_1(swigCPtr, count, ch), false);
  }

  public virtual gcstring assign(gcstring str) {
    gcstring ret = new gcstring(LanveVanPINVOKE.gcstring_assign__SWIG_0(swigCPtr, gcstring.getCPtr(str)), false);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual gcstring assign(uint count, char ch) {
    return new gcstring(LanveVanPINVOKE.gcstring_assign__SWIG_1(swigCPtr, count, ch), false);
  }

  public virtual gcstring assign(string pc) {
    return new gcstring(LanveVanPINVOKE.gcstring_assign__SWIG_2(swigCPtr, pc), false);
  }

  public virtual gcstring assign(string pc, uint n) {
    return new gcstring(LanveVanPINVOKE.gcstring_assign__SWIG_3(swigCPtr, pc, n), false);
  }

  /// <summary>
  /// Differs from assign(string, uint) only by the type of n. assign("ab", 2) binds here because
  /// the literal 2 is an int; assign("ab", 2u) binds to the uint overload and calls
  /// gcstring_assign__SWIG_3 instead.
  /// </summary>
  public virtual gcstring assign(string pStringUTF16, int n) {
    return new gcstring(LanveVanPINVOKE.gcstring_assign__SWIG_5(swigCPtr, pStringUTF16, n), false);
  }

  /// <summary>
  /// The int comes straight from gcstring_compare; nothing is normalized here.
  /// </summary>
  public virtual int compare(gcstring str) {
    int ret = LanveVanPINVOKE.gcstring_compare(swigCPtr, gcstring.getCPtr(str));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The returned gcwchar owns its native buffer, so the caller should dispose it to free that
  /// buffer before finalization.
  /// </summary>
  public virtual gcwchar w_str() {
    return  new gcwchar(LanveVanPINVOKE.gcstring_w_str(swigCPtr), true);
  }

  /// <summary>
  /// Uses the same pointer, ownership and Dispose pattern as gcstring, but frees with
  /// delete_gcstring_gcwchar.
  /// </summary>
  public class gcwchar : IDisposable {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal gcwchar(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(gcwchar obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~gcwchar() {
      Dispose(false);
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) {
      lock(this) {
        if (swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            LanveVanPINVOKE.delete_gcstring_gcwchar(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
      }
    }

    public gcwchar(uint n) : this(LanveVanPINVOKE.new_gcstring_gcwchar__SWIG_0(n), true) {
    }

    /// <summary>
    /// A null rhs becomes a zero handle through getCPtr; any native error is rethrown after
    /// construction.
    /// </summary>
    public gcwchar(gcstring.gcwchar rhs) : this(LanveVanPINVOKE.new_gcstring_gcwchar__SWIG_1(gcstring.gcwchar.getCPtr(rhs)), true) {
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// Marshal.PtrToStringUni copies the buffer up to its first null character into a new managed
    /// string, and returns null if the native call yields a zero pointer.
    /// </summary>
    public string c_str() {
      return System.Runtime.InteropServices.Marshal.PtrToStringUni(LanveVanPINVOKE.gcstring_gcwchar_c_str(swigCPtr));
    }

    /// <summary>
    /// Reads the length from the native buffer rather than from a managed copy.
    /// </summary>
    public uint length() {
      return LanveVanPINVOKE.gcstring_gcwchar_length(swigCPtr);
    }

  }

  /// <summary>
  /// Conversion to a managed string is set by the LanveVanPINVOKE declaration, not by this method.
  /// </summary>
  public virtual string c_str() {
    return LanveVanPINVOKE.gcstring_c_str(swigCPtr);
  }

  public virtual bool empty() {
    return LanveVanPINVOKE.gcstring_empty(swigCPtr);
  }

  /// <summary>
  /// Positions are returned as uint; the native sentinel for comparison can be read through npos or
  /// _npos.
  /// </summary>
  public virtual uint find(char ch, uint offset) {
    return LanveVanPINVOKE.gcstring_find__SWIG_0(swigCPtr, ch, offset);
  }

  public virtual uint find(char ch) {
    return LanveVanPINVOKE.gcstring_find__SWIG_1(swigCPtr, ch);
  }

  public virtual uint find(gcstring str, uint offset) {
    uint ret = LanveVanPINVOKE.gcstring_find__SWIG_2(swigCPtr, gcstring.getCPtr(str), offset);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint find(gcstring str) {
    uint ret = LanveVanPINVOKE.gcstring_find__SWIG_3(swigCPtr, gcstring.getCPtr(str));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint find(gcstring str, uint offset, uint count) {
    uint ret = LanveVanPINVOKE.gcstring_find__SWIG_4(swigCPtr, gcstring.getCPtr(str), offset, count);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint find(string pc, uint offset) {
    return LanveVanPINVOKE.gcstring_find__SWIG_5(swigCPtr, pc, offset);
  }

  public virtual uint find(string pc) {
    return LanveVanPINVOKE.gcstring_find__SWIG_6(swigCPtr, pc);
  }

  public virtual uint find(string pc, uint offset, uint count) {
    return LanveVanPINVOKE.gcstring_find__SWIG_7(swigCPtr, pc, offset, count);
  }

  public virtual uint length() {
    return LanveVanPINVOKE.gcstring_length(swigCPtr);
  }

  public virtual uint size() {
    return LanveVanPINVOKE.gcstring_size(swigCPtr);
  }

  /// <summary>
  /// resize and reserve return nothing and check for no pending exception.
  /// </summary>
  public virtual void resize(uint n) {
    LanveVanPINVOKE.gcstring_resize(swigCPtr, n);
  }

  public virtual void reserve(uint n) {
    LanveVanPINVOKE.gcstring_reserve__SWIG_0(swigCPtr, n);
  }

  public virtual void reserve() {
    LanveVanPINVOKE.gcstring_reserve__SWIG_1(swigCPtr);
  }

  /// <summary>
  /// Both erase overloads return non-owning wrappers, like append and assign.
  /// </summary>
  public virtual gcstring erase(uint pos, uint len) {
    return new gcstring(LanveVanPINVOKE.gcstring_erase__SWIG_0(swigCPtr, pos, len), false);
  }

  public virtual gcstring erase(uint pos) {
    return new gcstring(LanveVanPINVOKE.gcstring_erase__SWIG_1(swigCPtr, pos), false);
  }

  public virtual uint max_size() {
    return LanveVanPINVOKE.gcstring_max_size(swigCPtr);
  }

  /// <summary>
  /// Unlike erase, each substr overload returns an owning wrapper, so every result holds native
  /// memory until it is disposed or finalized.
  /// </summary>
  public virtual gcstring substr(uint offset, uint count) {
    return new gcstring(LanveVanPINVOKE.gcstring_substr__SWIG_0(swigCPtr, offset, count), true);
  }

  public virtual gcstring substr(uint offset) {
    return new gcstring(LanveVanPINVOKE.gcstring_substr__SWIG_1(swigCPtr, offset), true);
  }

  public virtual gcstring substr() {
    return new gcstring(LanveVanPINVOKE.gcstring_substr__SWIG_2(swigCPtr), true);
  }

  /// <summary>
  /// The find_first_of, find_first_not_of, find_last_of and find_last_not_of overloads that take a
  /// gcstring rethrow native errors; the char overloads do not check.
  /// </summary>
  public virtual uint find_first_of(gcstring str, uint offset) {
    uint ret = LanveVanPINVOKE.gcstring_find_first_of__SWIG_0(swigCPtr, gcstring.getCPtr(str), offset);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint find_first_of(gcstring str) {
    uint ret = LanveVanPINVOKE.gcstring_find_first_of__SWIG_1(swigCPtr, gcstring.getCPtr(str));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint find_first_not_of(gcstring str, uint offset) {
    uint ret = LanveVanPINVOKE.gcstring_find_first_not_of__SWIG_0(swigCPtr, gcstring.getCPtr(str), offset);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint find_first_not_of(gcstring str) {
    uint ret = LanveVanPINVOKE.gcstring_find_first_not_of__SWIG_1(swigCPtr, gcstring.getCPtr(str));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint find_last_of(gcstring str, uint offset) {
    uint ret = LanveVanPINVOKE.gcstring_find_last_of__SWIG_0(swigCPtr, gcstring.getCPtr(str), offset);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint find_last_of(gcstring str) {
    uint ret = LanveVanPINVOKE.gcstring_find_last_of__SWIG_1(swigCPtr, gcstring.getCPtr(str));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint find_last_of(char c, uint offset) {
    return LanveVanPINVOKE.gcstring_find_last_of__SWIG_2(swigCPtr, c, offset);
  }

  public virtual uint find_last_of(char c) {
    return LanveVanPINVOKE.gcstring_find_last_of__SWIG_3(swigCPtr, c);
  }

  public virtual uint find_last_not_of(gcstring str, uint offset) {
    uint ret = LanveVanPINVOKE.gcstring_find_last_not_of__SWIG_0(swigCPtr, gcstring.getCPtr(str), offset);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint find_last_not_of(gcstring str) {
    uint ret = LanveVanPINVOKE.gcstring_find_last_not_of__SWIG_1(swigCPtr, gcstring.getCPtr(str));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint find_last_not_of(char c, uint offset) {
    return LanveVanPINVOKE.gcstring_find_last_not_of__SWIG_2(swigCPtr, c, offset);
  }

  public virtual uint find_last_not_of(char c) {
    return LanveVanPINVOKE.gcstring_find_last_not_of__SWIG_3(swigCPtr, c);
  }

  /// <summary>
  /// Fetches the value from native code on every call; nothing is cached.
  /// </summary>
  public static uint _npos() {
    return LanveVanPINVOKE.gcstring__npos();
  }

  /// <summary>
  /// The other string is passed by handle and is not checked for null before the native call.
  /// </summary>
  public virtual void swap(gcstring Right) {
    LanveVanPINVOKE.gcstring_swap(swigCPtr, gcstring.getCPtr(Right));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The getter calls gcstring_npos_get on each read rather than storing the value.
  /// </summary>
  public static uint npos {
    get {
      return LanveVanPINVOKE.gcstring_npos_get();
    } 
  }

}

}
