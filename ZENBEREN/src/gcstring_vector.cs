/*
 * Wraps a native vector of gcstring values, plus its two iterator kinds, as IDisposable classes
 * that forward calls through HandleRef pointers to LanveVanPINVOKE. Each wrapper has an ownership
 * flag. Objects from the public constructors, begin, end, the iterator forms of erase and insert,
 * substr and w_str own their native memory and free it on Dispose or finalization. Element
 * accessors and the string-editing calls on iterator return wrappers that free nothing. Most calls
 * taking a gcstring or vector handle then check SWIGPendingException and rethrow what the native
 * side recorded.
 */
namespace ZENBEREN {
    using System;
    using System.Runtime.InteropServices;

    public class gcstring_vector : IDisposable {
        /// <summary>
        /// Native vector address, paired with this wrapper so the wrapper stays reachable while a
        /// native call uses the pointer. It is reset to a zero handle once disposed.
        /// </summary>
        private HandleRef swigCPtr;
        /// <summary>
        /// True only when this wrapper must delete the native vector. It is false for the result of
        /// assign(gcstring_vector), whose native object is not freed through it.
        /// </summary>
        protected bool swigCMemOwn;

        /// <summary>
        /// Adopts an existing native pointer; cMemoryOwn decides whether Dispose will delete it.
        /// </summary>
        internal gcstring_vector(IntPtr cPtr, bool cMemoryOwn) {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        /// <summary>
        /// Returns a zero handle for null so a null argument reaches native code as a null pointer
        /// rather than throwing here.
        /// </summary>
        internal static HandleRef getCPtr(gcstring_vector obj) {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Finalizer path: frees the native vector only if Dispose has not already done so, since
        /// Dispose suppresses finalization.
        /// </summary>
        ~gcstring_vector() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clearing swigCMemOwn before the delete and zeroing the handle afterwards make any later
        /// call a no-op, so the vector is deleted at most once. A non-owning wrapper only gets its
        /// handle cleared. The lock keeps an explicit Dispose and the finalizer from running this
        /// body at the same time; disposing is not consulted.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            lock(this) {
                if(swigCPtr.Handle != IntPtr.Zero) {
                    if (swigCMemOwn) {
                        swigCMemOwn = false;
                        LanveVanPINVOKE.delete_gcstring_vector(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
            }
        }

  /// <summary>
  /// Empty native vector, owned by this wrapper.
  /// </summary>
  public gcstring_vector() : this(LanveVanPINVOKE.new_gcstring_vector__SWIG_0(), true) {
  }

  /// <summary>
  /// Vector of uiSize copies of str. A null str is passed as a zero handle, and any error the
  /// native side records is thrown once construction has finished.
  /// </summary>
  public gcstring_vector(uint uiSize, gcstring str) : this(LanveVanPINVOKE.new_gcstring_vector__SWIG_1(uiSize, gcstring.getCPtr(str)), true) {
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Vector sized to uiSize, with no element value supplied from managed code.
  /// </summary>
  public gcstring_vector(uint uiSize) : this(LanveVanPINVOKE.new_gcstring_vector__SWIG_2(uiSize), true) {
  }

  /// <summary>
  /// Builds a new native vector from obj, owned by this wrapper and freed independently of obj.
  /// </summary>
  public gcstring_vector(gcstring_vector obj) : this(LanveVanPINVOKE.new_gcstring_vector__SWIG_3(gcstring_vector.getCPtr(obj)), true) {
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Replaces the contents with n copies of val, rethrowing any recorded native error.
  /// </summary>
  public virtual void assign(uint n, gcstring val) {
    LanveVanPINVOKE.gcstring_vector_assign__SWIG_0(swigCPtr, n, gcstring.getCPtr(val));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void clear() {
    LanveVanPINVOKE.gcstring_vector_clear(swigCPtr);
  }

  /// <summary>
  /// Returns a new owning iterator from the native erase. The pos wrapper passed in still has to be
  /// disposed by the caller.
  /// </summary>
  public virtual gcstring_vector.iterator erase(gcstring_vector.iterator pos) {
    gcstring_vector.iterator ret = new gcstring_vector.iterator(LanveVanPINVOKE.gcstring_vector_erase__SWIG_0(swigCPtr, gcstring_vector.iterator.getCPtr(pos)), true);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// at, back and front return wrappers created with ownership false, so disposing them frees
  /// nothing. No index or emptiness check happens in this class before the native call.
  /// </summary>
  public virtual gcstring at(uint uiIndex) {
    return new gcstring(LanveVanPINVOKE.gcstring_vector_at__SWIG_0(swigCPtr, uiIndex), false);
  }

  public virtual gcstring back() {
    return new gcstring(LanveVanPINVOKE.gcstring_vector_back__SWIG_0(swigCPtr), false);
  }

  /// <summary>
  /// begin and end each allocate a fresh native iterator owned by the returned wrapper. A loop that
  /// calls end() on every pass creates one per call until each is disposed or finalized.
  /// </summary>
  public virtual gcstring_vector.iterator begin() {
    return new gcstring_vector.iterator(LanveVanPINVOKE.gcstring_vector_begin__SWIG_0(swigCPtr), true);
  }

  public virtual uint capacity() {
    return LanveVanPINVOKE.gcstring_vector_capacity(swigCPtr);
  }

  public virtual gcstring_vector.iterator end() {
    return new gcstring_vector.iterator(LanveVanPINVOKE.gcstring_vector_end__SWIG_0(swigCPtr), true);
  }

  public virtual gcstring front() {
    return new gcstring(LanveVanPINVOKE.gcstring_vector_front__SWIG_0(swigCPtr), false);
  }

  public virtual uint max_size() {
    return LanveVanPINVOKE.gcstring_vector_max_size(swigCPtr);
  }

  /// <summary>
  /// Element count as reported by native code, as an unsigned 32-bit value.
  /// </summary>
  public virtual uint size() {
    return LanveVanPINVOKE.gcstring_vector_size(swigCPtr);
  }

  /// <summary>
  /// Iterator-based insert of str at pos; it returns a new owning iterator and leaves pos for the
  /// caller to dispose.
  /// </summary>
  public virtual gcstring_vector.iterator insert(gcstring_vector.iterator pos, gcstring str) {
    gcstring_vector.iterator ret = new gcstring_vector.iterator(LanveVanPINVOKE.gcstring_vector_insert__SWIG_0(swigCPtr, gcstring_vector.iterator.getCPtr(pos), gcstring.getCPtr(str)), true);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool empty() {
    return LanveVanPINVOKE.gcstring_vector_empty(swigCPtr);
  }

  /// <summary>
  /// Removes the last element; no emptiness check happens here before the native call.
  /// </summary>
  public virtual void pop_back() {
    LanveVanPINVOKE.gcstring_vector_pop_back(swigCPtr);
  }

  /// <summary>
  /// Appends str at the end; a null str goes across as a zero handle and any error recorded for it
  /// is rethrown.
  /// </summary>
  public virtual void push_back(gcstring str) {
    LanveVanPINVOKE.gcstring_vector_push_back(swigCPtr, gcstring.getCPtr(str));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// New slots added by growing to uiSize take the value str; the overload without str leaves that
  /// choice to native code.
  /// </summary>
  public virtual void resize(uint uiSize, gcstring str) {
    LanveVanPINVOKE.gcstring_vector_resize__SWIG_0(swigCPtr, uiSize, gcstring.getCPtr(str));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void resize(uint uiSize) {
    LanveVanPINVOKE.gcstring_vector_resize__SWIG_1(swigCPtr, uiSize);
  }

  /// <summary>
  /// Passes the requested capacity straight to native code; size() is not changed by this wrapper.
  /// </summary>
  public virtual void reserve(uint uiSize) {
    LanveVanPINVOKE.gcstring_vector_reserve(swigCPtr, uiSize);
  }

  /// <summary>
  /// Asks native code whether str is present; a recorded native error is thrown before the result
  /// is returned.
  /// </summary>
  public virtual bool contains(gcstring str) {
    bool ret = LanveVanPINVOKE.gcstring_vector_contains(swigCPtr, gcstring.getCPtr(str));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Wraps the pointer returned by the native assign with ownership false, so disposing the result
  /// never frees that native vector.
  /// </summary>
  public virtual gcstring_vector assign(gcstring_vector obj) {
    gcstring_vector ret = new gcstring_vector(LanveVanPINVOKE.gcstring_vector_assign__SWIG_1(swigCPtr, gcstring_vector.getCPtr(obj)), false);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Index-based erase returns nothing, unlike the iterator overload, and performs no range check
  /// in this class.
  /// </summary>
  public virtual void erase(uint uiIndex) {
    LanveVanPINVOKE.gcstring_vector_erase__SWIG_1(swigCPtr, uiIndex);
  }

  /// <summary>
  /// Index-based insert of str at uiIndex; a recorded native error is rethrown, and no result is
  /// returned.
  /// </summary>
  public virtual void insert(uint uiIndex, gcstring str) {
    LanveVanPINVOKE.gcstring_vector_insert__SWIG_1(swigCPtr, uiIndex, gcstring.getCPtr(str));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Read-side iterator wrapper. Besides dereferencing, it forwards string-style queries (find,
  /// substr, compare, length) to native functions using its own pointer.
  /// </summary>
  public class const_iterator : IDisposable {
    /// <summary>
    /// For an iterator instance this holds the upcast base pointer, while iterator keeps the
    /// underived one in its own field.
    /// </summary>
    private HandleRef swigCPtr;
    /// <summary>
    /// Shared with iterator, whose Dispose clears it first so this class never deletes the same
    /// native object a second time.
    /// </summary>
    protected bool swigCMemOwn;

    internal const_iterator(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    /// <summary>
    /// Zero handle for null, mirroring the vector's getCPtr.
    /// </summary>
    internal static HandleRef getCPtr(gcstring_vector.const_iterator obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~const_iterator() {
      Dispose(false);
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Same once-only release as the vector's Dispose, but deleting through the const_iterator
    /// native delete function.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      lock(this) {
        if(swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            LanveVanPINVOKE.delete_gcstring_vector_const_iterator(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
      }
    }

    /// <summary>
    /// Creates an owned native iterator from pStr; unlike most gcstring-taking calls, no
    /// pending-exception check follows.
    /// </summary>
    public const_iterator(gcstring pStr) : this(LanveVanPINVOKE.new_gcstring_vector_const_iterator__SWIG_0(gcstring.getCPtr(pStr)), true) {
    }

    public const_iterator() : this(LanveVanPINVOKE.new_gcstring_vector_const_iterator__SWIG_1(), true) {
    }

    /// <summary>
    /// Returns a non-owning wrapper without checking for a zero pointer, unlike __deref__.
    /// </summary>
    public gcstring __ref__() {
      return new gcstring(LanveVanPINVOKE.gcstring_vector_const_iterator___ref__(swigCPtr), false);
    }

    /// <summary>
    /// Gives null instead of a wrapper when native code returns a zero pointer; otherwise the
    /// wrapper does not own the element.
    /// </summary>
    public gcstring __deref__() {
      IntPtr cPtr = LanveVanPINVOKE.gcstring_vector_const_iterator___deref__(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new gcstring(cPtr, false);
    }

    /// <summary>
    /// Comparison result from native code, returned only after any recorded native error has been
    /// thrown.
    /// </summary>
    public int compare(gcstring str) {
      int ret = LanveVanPINVOKE.gcstring_vector_const_iterator_compare(swigCPtr, gcstring.getCPtr(str));
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// The returned gcwchar owns its native buffer, so the caller should dispose it to free it
    /// promptly.
    /// </summary>
    public gcstring.gcwchar w_str() {
      return new gcstring.gcwchar(LanveVanPINVOKE.gcstring_vector_const_iterator_w_str(swigCPtr), true);
    }

    /// <summary>
    /// The interop layer marshals the native result into a managed string.
    /// </summary>
    public string c_str() {
      return LanveVanPINVOKE.gcstring_vector_const_iterator_c_str(swigCPtr);
    }

    public bool empty() {
      return LanveVanPINVOKE.gcstring_vector_const_iterator_empty(swigCPtr);
    }

    /// <summary>
    /// The char overloads pass ch and offset directly and do not check for a pending native
    /// exception.
    /// </summary>
    public uint find(char ch, uint offset) {
      return LanveVanPINVOKE.gcstring_vector_const_iterator_find__SWIG_0(swigCPtr, ch, offset);
    }

    public uint find(char ch) {
      return LanveVanPINVOKE.gcstring_vector_const_iterator_find__SWIG_1(swigCPtr, ch);
    }

    /// <summary>
    /// The gcstring overloads pass str as a handle, zero for null, and rethrow any error the native
    /// side records.
    /// </summary>
    public uint find(gcstring str, uint offset) {
      uint ret = LanveVanPINVOKE.gcstring_vector_const_iterator_find__SWIG_2(swigCPtr, gcstring.getCPtr(str), offset);
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find(gcstring str) {
      uint ret = LanveVanPINVOKE.gcstring_vector_const_iterator_find__SWIG_3(swigCPtr, gcstring.getCPtr(str));
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find(gcstring str, uint offset, uint count) {
      uint ret = LanveVanPINVOKE.gcstring_vector_const_iterator_find__SWIG_4(swigCPtr, gcstring.getCPtr(str), offset, count);
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// The string overloads hand a managed string to the interop declaration for marshalling, with
    /// no pending-exception check afterwards.
    /// </summary>
    public uint find(string pc, uint offset) {
      return LanveVanPINVOKE.gcstring_vector_const_iterator_find__SWIG_5(swigCPtr, pc, offset);
    }

    public uint find(string pc) {
      return LanveVanPINVOKE.gcstring_vector_const_iterator_find__SWIG_6(swigCPtr, pc);
    }

    public uint find(string pc, uint offset, uint count) {
      return LanveVanPINVOKE.gcstring_vector_const_iterator_find__SWIG_7(swigCPtr, pc, offset, count);
    }

    /// <summary>
    /// length and size are separate native calls; this wrapper does not relate them.
    /// </summary>
    public uint length() {
      return LanveVanPINVOKE.gcstring_vector_const_iterator_length(swigCPtr);
    }

    public uint size() {
      return LanveVanPINVOKE.gcstring_vector_const_iterator_size(swigCPtr);
    }

    public uint max_size() {
      return LanveVanPINVOKE.gcstring_vector_const_iterator_max_size(swigCPtr);
    }

    /// <summary>
    /// Unlike element accessors, substr returns an owning gcstring, a separate native object the
    /// caller should dispose.
    /// </summary>
    public gcstring substr(uint offset, uint count) {
      return new gcstring(LanveVanPINVOKE.gcstring_vector_const_iterator_substr__SWIG_0(swigCPtr, offset, count), true);
    }

    public gcstring substr(uint offset) {
      return new gcstring(LanveVanPINVOKE.gcstring_vector_const_iterator_substr__SWIG_1(swigCPtr, offset), true);
    }

    public gcstring substr() {
      return new gcstring(LanveVanPINVOKE.gcstring_vector_const_iterator_substr__SWIG_2(swigCPtr), true);
    }

    /// <summary>
    /// find_first_of and find_first_not_of take a gcstring set, with or without a starting offset,
    /// and check for native errors.
    /// </summary>
    public uint find_first_of(gcstring str, uint offset) {
      uint ret = LanveVanPINVOKE.gcstring_vector_const_iterator_find_first_of__SWIG_0(swigCPtr, gcstring.getCPtr(str), offset);
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find_first_of(gcstring str) {
      uint ret = LanveVanPINVOKE.gcstring_vector_const_iterator_find_first_of__SWIG_1(swigCPtr, gcstring.getCPtr(str));
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find_first_not_of(gcstring str, uint offset) {
      uint ret = LanveVanPINVOKE.gcstring_vector_const_iterator_find_first_not_of__SWIG_0(swigCPtr, gcstring.getCPtr(str), offset);
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find_first_not_of(gcstring str) {
      uint ret = LanveVanPINVOKE.gcstring_vector_const_iterator_find_first_not_of__SWIG_1(swigCPtr, gcstring.getCPtr(str));
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// find_last_of and find_last_not_of come in gcstring forms, which check for native errors, and
    /// char forms, which do not.
    /// </summary>
    public uint find_last_of(gcstring str, uint offset) {
      uint ret = LanveVanPINVOKE.gcstring_vector_const_iterator_find_last_of__SWIG_0(swigCPtr, gcstring.getCPtr(str), offset);
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find_last_of(gcstring str) {
      uint ret = LanveVanPINVOKE.gcstring_vector_const_iterator_find_last_of__SWIG_1(swigCPtr, gcstring.getCPtr(str));
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find_last_of(char c, uint offset) {
      return LanveVanPINVOKE.gcstring_vector_const_iterator_find_last_of__SWIG_2(swigCPtr, c, offset);
    }

    public uint find_last_of(char c) {
      return LanveVanPINVOKE.gcstring_vector_const_iterator_find_last_of__SWIG_3(swigCPtr, c);
    }

    public uint find_last_not_of(gcstring str, uint offset) {
      uint ret = LanveVanPINVOKE.gcstring_vector_const_iterator_find_last_not_of__SWIG_0(swigCPtr, gcstring.getCPtr(str), offset);
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find_last_not_of(gcstring str) {
      uint ret = LanveVanPINVOKE.gcstring_vector_const_iterator_find_last_not_of__SWIG_1(swigCPtr, gcstring.getCPtr(str));
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find_last_not_of(char c, uint offset) {
      return LanveVanPINVOKE.gcstring_vector_const_iterator_find_last_not_of__SWIG_2(swigCPtr, c, offset);
    }

    public uint find_last_not_of(char c) {
      return LanveVanPINVOKE.gcstring_vector_const_iterator_find_last_not_of__SWIG_3(swigCPtr, c);
    }

    /// <summary>
    /// Read from native code on every access rather than cached in managed code.
    /// </summary>
    public uint npos {
      get {
        return LanveVanPINVOKE.gcstring_vector_const_iterator_npos_get(swigCPtr);
      } 
    }

  }

  /// <summary>
  /// Writable iterator. Its methods reuse base names without override, so they hide the
  /// const_iterator ones; a call through a const_iterator-typed reference runs the base version
  /// with the upcast pointer.
  /// </summary>
  public class iterator : const_iterator {
    /// <summary>
    /// Underived native iterator pointer, separate from the base class's upcast pointer; erase and
    /// insert on the vector use this one through getCPtr.
    /// </summary>
    private HandleRef swigCPtr;

    /// <summary>
    /// The base receives the pointer upcast by native code together with the same ownership flag,
    /// then this class records the original pointer.
    /// </summary>
    internal iterator(IntPtr cPtr, bool cMemoryOwn) : base(LanveVanPINVOKE.gcstring_vector_iterator_SWIGUpcast(cPtr), cMemoryOwn) {
      swigCPtr = new HandleRef(this, cPtr);
    }

    /// <summary>
    /// Returns the derived pointer, not the base one, which is what the vector's iterator-based
    /// erase and insert expect.
    /// </summary>
    internal static HandleRef getCPtr(gcstring_vector.iterator obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    /// <summary>
    /// Worked order for an owning iterator: the flag is cleared and the native iterator deleted
    /// through the derived pointer. base.Dispose then sees swigCMemOwn false and only zeroes its
    /// handle. Moving base.Dispose first would delete through the base function instead.
    /// </summary>
    protected override void Dispose(bool disposing) {
      lock(this) {
        if(swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            LanveVanPINVOKE.delete_gcstring_vector_iterator(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// Owned native iterator created from pStr, with no pending-exception check.
    /// </summary>
    public iterator(gcstring pStr) : this(LanveVanPINVOKE.new_gcstring_vector_iterator__SWIG_0(gcstring.getCPtr(pStr)), true) {
    }

    public iterator() : this(LanveVanPINVOKE.new_gcstring_vector_iterator__SWIG_1(), true) {
    }

    /// <summary>
    /// Hides the base __ref__ and reads through the derived pointer; the result does not own the
    /// element.
    /// </summary>
    public gcstring __ref__() {
      return new gcstring(LanveVanPINVOKE.gcstring_vector_iterator___ref__(swigCPtr), false);
    }

    public gcstring __deref__() {
      IntPtr cPtr = LanveVanPINVOKE.gcstring_vector_iterator___deref__(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new gcstring(cPtr, false);
    }

    /// <summary>
    /// append and assign return non-owning wrappers around whatever pointer native code returns, so
    /// disposing them frees nothing.
    /// </summary>
    public gcstring append(gcstring str) {
      gcstring ret = new gcstring(LanveVanPINVOKE.gcstring_vector_iterator_append__SWIG_0(swigCPtr, gcstring.getCPtr(str)), false);
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public gcstring append(uint count, char ch) {
      return new gcstring(LanveVanPINVOKE.gcstring_vector_iterator_append__SWIG_1(swigCPtr, count, ch), false);
    }

    public gcstring assign(gcstring str) {
      gcstring ret = new gcstring(LanveVanPINVOKE.gcstring_vector_iterator_assign__SWIG_0(swigCPtr, gcstring.getCPtr(str)), false);
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public gcstring assign(uint count, char ch) {
      return new gcstring(LanveVanPINVOKE.gcstring_vector_iterator_assign__SWIG_1(swigCPtr, count, ch), false);
    }

    /// <summary>
    /// Overload choice between the next two forms rests only on uint versus int. assign(s, 3) binds
    /// to the int pStringUTF16 form, while assign(s, 3u) binds to the uint form.
    /// </summary>
    public gcstring assign(string pc) {
      return new gcstring(LanveVanPINVOKE.gcstring_vector_iterator_assign__SWIG_2(swigCPtr, pc), false);
    }

    public gcstring assign(string pc, uint n) {
      return new gcstring(LanveVanPINVOKE.gcstring_vector_iterator_assign__SWIG_3(swigCPtr, pc, n), false);
    }

    public gcstring assign(string pStringUTF16, int n) {
      return new gcstring(LanveVanPINVOKE.gcstring_vector_iterator_assign__SWIG_5(swigCPtr, pStringUTF16, n), false);
    }

    /// <summary>
    /// Same contract as the base compare, but evaluated through the derived pointer.
    /// </summary>
    public int compare(gcstring str) {
      int ret = LanveVanPINVOKE.gcstring_vector_iterator_compare(swigCPtr, gcstring.getCPtr(str));
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public gcstring.gcwchar w_str() {
      return new gcstring.gcwchar(LanveVanPINVOKE.gcstring_vector_iterator_w_str(swigCPtr), true);
    }

    public string c_str() {
      return LanveVanPINVOKE.gcstring_vector_iterator_c_str(swigCPtr);
    }

    public bool empty() {
      return LanveVanPINVOKE.gcstring_vector_iterator_empty(swigCPtr);
    }

    public uint find(char ch, uint offset) {
      return LanveVanPINVOKE.gcstring_vector_iterator_find__SWIG_0(swigCPtr, ch, offset);
    }

    public uint find(char ch) {
      return LanveVanPINVOKE.gcstring_vector_iterator_find__SWIG_1(swigCPtr, ch);
    }

    public uint find(gcstring str, uint offset) {
      uint ret = LanveVanPINVOKE.gcstring_vector_iterator_find__SWIG_2(swigCPtr, gcstring.getCPtr(str), offset);
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find(gcstring str) {
      uint ret = LanveVanPINVOKE.gcstring_vector_iterator_find__SWIG_3(swigCPtr, gcstring.getCPtr(str));
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find(gcstring str, uint offset, uint count) {
      uint ret = LanveVanPINVOKE.gcstring_vector_iterator_find__SWIG_4(swigCPtr, gcstring.getCPtr(str), offset, count);
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find(string pc, uint offset) {
      return LanveVanPINVOKE.gcstring_vector_iterator_find__SWIG_5(swigCPtr, pc, offset);
    }

    public uint find(string pc) {
      return LanveVanPINVOKE.gcstring_vector_iterator_find__SWIG_6(swigCPtr, pc);
    }

    public uint find(string pc, uint offset, uint count) {
      return LanveVanPINVOKE.gcstring_vector_iterator_find__SWIG_7(swigCPtr, pc, offset, count);
    }

    public uint length() {
      return LanveVanPINVOKE.gcstring_vector_iterator_length(swigCPtr);
    }

    public uint size() {
      return LanveVanPINVOKE.gcstring_vector_iterator_size(swigCPtr);
    }

    /// <summary>
    /// resize and reserve forward to native code and give nothing back; reserve() with no argument
    /// uses a separate native entry.
    /// </summary>
    public void resize(uint n) {
      LanveVanPINVOKE.gcstring_vector_iterator_resize(swigCPtr, n);
    }

    public void reserve(uint n) {
      LanveVanPINVOKE.gcstring_vector_iterator_reserve__SWIG_0(swigCPtr, n);
    }

    public void reserve() {
      LanveVanPINVOKE.gcstring_vector_iterator_reserve__SWIG_1(swigCPtr);
    }

    /// <summary>
    /// erase here edits characters by position and returns a non-owning wrapper, unlike the
    /// vector's erase methods.
    /// </summary>
    public gcstring erase(uint pos, uint len) {
      return new gcstring(LanveVanPINVOKE.gcstring_vector_iterator_erase__SWIG_0(swigCPtr, pos, len), false);
    }

    public gcstring erase(uint pos) {
      return new gcstring(LanveVanPINVOKE.gcstring_vector_iterator_erase__SWIG_1(swigCPtr, pos), false);
    }

    public uint max_size() {
      return LanveVanPINVOKE.gcstring_vector_iterator_max_size(swigCPtr);
    }

    /// <summary>
    /// substr results own a new native object, as in const_iterator.
    /// </summary>
    public gcstring substr(uint offset, uint count) {
      return new gcstring(LanveVanPINVOKE.gcstring_vector_iterator_substr__SWIG_0(swigCPtr, offset, count), true);
    }

    public gcstring substr(uint offset) {
      return new gcstring(LanveVanPINVOKE.gcstring_vector_iterator_substr__SWIG_1(swigCPtr, offset), true);
    }

    public gcstring substr() {
      return new gcstring(LanveVanPINVOKE.gcstring_vector_iterator_substr__SWIG_2(swigCPtr), true);
    }

    /// <summary>
    /// Search overloads mirror const_iterator's, including its split between checked gcstring forms
    /// and unchecked char forms.
    /// </summary>
    public uint find_first_of(gcstring str, uint offset) {
      uint ret = LanveVanPINVOKE.gcstring_vector_iterator_find_first_of__SWIG_0(swigCPtr, gcstring.getCPtr(str), offset);
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find_first_of(gcstring str) {
      uint ret = LanveVanPINVOKE.gcstring_vector_iterator_find_first_of__SWIG_1(swigCPtr, gcstring.getCPtr(str));
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find_first_not_of(gcstring str, uint offset) {
      uint ret = LanveVanPINVOKE.gcstring_vector_iterator_find_first_not_of__SWIG_0(swigCPtr, gcstring.getCPtr(str), offset);
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find_first_not_of(gcstring str) {
      uint ret = LanveVanPINVOKE.gcstring_vector_iterator_find_first_not_of__SWIG_1(swigCPtr, gcstring.getCPtr(str));
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find_last_of(gcstring str, uint offset) {
      uint ret = LanveVanPINVOKE.gcstring_vector_iterator_find_last_of__SWIG_0(swigCPtr, gcstring.getCPtr(str), offset);
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find_last_of(gcstring str) {
      uint ret = LanveVanPINVOKE.gcstring_vector_iterator_find_last_of__SWIG_1(swigCPtr, gcstring.getCPtr(str));
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find_last_of(char c, uint offset) {
      return LanveVanPINVOKE.gcstring_vector_iterator_find_last_of__SWIG_2(swigCPtr, c, offset);
    }

    public uint find_last_of(char c) {
      return LanveVanPINVOKE.gcstring_vector_iterator_find_last_of__SWIG_3(swigCPtr, c);
    }

    public uint find_last_not_of(gcstring str, uint offset) {
      uint ret = LanveVanPINVOKE.gcstring_vector_iterator_find_last_not_of__SWIG_0(swigCPtr, gcstring.getCPtr(str), offset);
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find_last_not_of(gcstring str) {
      uint ret = LanveVanPINVOKE.gcstring_vector_iterator_find_last_not_of__SWIG_1(swigCPtr, gcstring.getCPtr(str));
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint find_last_not_of(char c, uint offset) {
      return LanveVanPINVOKE.gcstring_vector_iterator_find_last_not_of__SWIG_2(swigCPtr, c, offset);
    }

    public uint find_last_not_of(char c) {
      return LanveVanPINVOKE.gcstring_vector_iterator_find_last_not_of__SWIG_3(swigCPtr, c);
    }

    /// <summary>
    /// _npos is a method and npos a property; each calls its own native function.
    /// </summary>
    public uint _npos() {
      return LanveVanPINVOKE.gcstring_vector_iterator__npos(swigCPtr);
    }

    /// <summary>
    /// Hands the Right handle, zero for null, to native swap and rethrows any recorded native
    /// error.
    /// </summary>
    public void swap(gcstring Right) {
      LanveVanPINVOKE.gcstring_vector_iterator_swap(swigCPtr, gcstring.getCPtr(Right));
      if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// Read through the derived pointer on every access; hides the base npos property.
    /// </summary>
    public uint npos {
      get {
        return LanveVanPINVOKE.gcstring_vector_iterator_npos_get(swigCPtr);
      } 
    }

  }

}

}
