/*
 * Presents a native list of FADeviceInfo as a .NET collection. Counting, indexing, copying, range
 * operations, insertion and removal all go through LanveVanPINVOKE calls on the held handle, and
 * most of them rethrow a pending native exception afterwards. The indexer and the enumerator hand
 * out wrappers that do not own their element. CopyTo and ToArray fill arrays with owned copies
 * instead. The nested enumerator records Count when it is created and stops as soon as Count
 * differs. Dispose deletes the native list at most once, and only if this wrapper owns it.
 */
namespace ZENBEREN {

using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

public class STDDeviceInfoList : IDisposable, IEnumerable<FADeviceInfo>
{
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  /// <summary>
  /// cMemoryOwn is true for lists this wrapper created, such as those from GetRange and Repeat. It
  /// decides whether Dispose deletes the native list.
  /// </summary>
  internal STDDeviceInfoList(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(STDDeviceInfoList obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~STDDeviceInfoList() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock plus zeroing the handle means repeated or concurrent Dispose calls, including the
    // finalizer's, free the list at most once.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          LanveVanPINVOKE.delete_STDDeviceInfoList(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

    /// <summary>
    /// this() first creates an empty owned native list, then each element is appended with Add. A
    /// sequence item that is not an FADeviceInfo makes the foreach cast throw InvalidCastException.
    /// </summary>
    public STDDeviceInfoList(IEnumerable c) : this()
      {
        if (c == null)
          throw new ArgumentNullException("c");
        foreach (FADeviceInfo element in c)
          Add(element);
      }
    /// <summary>
    /// A null sequence throws ArgumentNullException before any element is added.
    /// </summary>
    public STDDeviceInfoList(IEnumerable<FADeviceInfo> c) : this()
      {
        if (c == null)
          throw new ArgumentNullException("c");
        foreach (FADeviceInfo element in c)
          Add(element);
      }

    public bool IsFixedSize {
    get {
        return false;
    }
    }

    public bool IsReadOnly {
    get {
        return false;
    }
    }

    /// <summary>
    /// The getter returns a non-owning view of the stored element, so disposing that view frees
    /// nothing. The setter hands the value's pointer to the native setitem.
    /// </summary>
    public FADeviceInfo this[int index]  {
    get {
      return getitem(index);
    }
    set {
      setitem(index, value);
    }
  }

    public int Capacity {
    get {
        return (int)capacity();
    }
    set {
        // Values smaller than Count are refused. For example, with Count 5, setting Capacity to 3
        // throws, while setting it to 8 reserves room for 8.
        if ((uint)value < size())
            throw new ArgumentOutOfRangeException("Capacity");
        reserve((uint)value);
    }
    }

    public int Count {
    get {
        // The native size is unsigned 64-bit and is narrowed to int here.
        return (int)size();
    }
    }

    public bool IsSynchronized {
    get {
        return false;
    }
    }

    public void CopyTo(FADeviceInfo[] array)
      {
          // Both shorter overloads copy the whole list from element 0.
          CopyTo(0, array, 0, this.Count);
      }

    public void CopyTo(FADeviceInfo[] array, int arrayIndex)
      {
          CopyTo(0, array, arrayIndex, this.Count);
      }

    public void CopyTo(int index, FADeviceInfo[] array, int arrayIndex, int count)
      {
        if (array == null)
          throw new ArgumentNullException("array");
        if (index < 0)
          throw new ArgumentOutOfRangeException("index", "Value is less than zero");
        if (arrayIndex < 0)
          throw new ArgumentOutOfRangeException("arrayIndex", "Value is less than zero");
        if (count < 0)
          throw new ArgumentOutOfRangeException("count", "Value is less than zero");
        if (array.Rank > 1)
          throw new ArgumentException("Multi dimensional array.", "array");
        // Example: with Count 4, index 2 and count 3 give 5 > 4, so it throws. The destination
        // array must also have count slots from arrayIndex onward.
        if (index+count > this.Count || arrayIndex+count > array.Length)
          throw new ArgumentException("Number of elements to copy is too large.");
        for (int i=0; i<count; i++)
          array.SetValue(getitemcopy(index+i), arrayIndex+i);
      }

    public FADeviceInfo[] ToArray() {
        FADeviceInfo[] array = new FADeviceInfo[this.Count];
        this.CopyTo(array);
        return array;
    }

    IEnumerator<FADeviceInfo> System.Collections.Generic.IEnumerable<FADeviceInfo>.GetEnumerator() {
      return new STDDeviceInfoListEnumerator(this);
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return new STDDeviceInfoListEnumerator(this);
    }

    /// <summary>
    /// All three GetEnumerator forms return the same enumerator type. This public one lets foreach
    /// on the concrete type use it without an interface cast.
    /// </summary>
    public STDDeviceInfoList.STDDeviceInfoListEnumerator GetEnumerator() {
      return new STDDeviceInfoListEnumerator(this);
    }

  public void Clear() {
    LanveVanPINVOKE.STDDeviceInfoList_Clear(swigCPtr);
  }

  public void Add(FADeviceInfo x) {
    LanveVanPINVOKE.STDDeviceInfoList_Add(swigCPtr, FADeviceInfo.getCPtr(x));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// size, capacity and reserve back Count and Capacity. They stay private so callers see int
  /// values and the Capacity check.
  /// </summary>
  private ulong size() {
    ulong ret = LanveVanPINVOKE.STDDeviceInfoList_size(swigCPtr);
    return ret;
  }

  private ulong capacity() {
    ulong ret = LanveVanPINVOKE.STDDeviceInfoList_capacity(swigCPtr);
    return ret;
  }

  private void reserve(ulong n) {
    LanveVanPINVOKE.STDDeviceInfoList_reserve(swigCPtr, n);
  }

  /// <summary>
  /// Creates an empty native list owned by this wrapper.
  /// </summary>
  public STDDeviceInfoList() : this(LanveVanPINVOKE.new_STDDeviceInfoList__SWIG_0(), true) {
  }

  /// <summary>
  /// Asks the native side to build a new owned list from other's elements. A null other is passed
  /// as a null pointer.
  /// </summary>
  public STDDeviceInfoList(STDDeviceInfoList other) : this(LanveVanPINVOKE.new_STDDeviceInfoList__SWIG_1(STDDeviceInfoList.getCPtr(other)), true) {
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public STDDeviceInfoList(int capacity) : this(LanveVanPINVOKE.new_STDDeviceInfoList__SWIG_2(capacity), true) {
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Passing true makes the returned wrapper own its copy. getitem below passes false, so its
  /// wrapper only refers to the stored element.
  /// </summary>
  private FADeviceInfo getitemcopy(int index) {
    FADeviceInfo ret = new FADeviceInfo(LanveVanPINVOKE.STDDeviceInfoList_getitemcopy(swigCPtr, index), true);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  private FADeviceInfo getitem(int index) {
    FADeviceInfo ret = new FADeviceInfo(LanveVanPINVOKE.STDDeviceInfoList_getitem(swigCPtr, index), false);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  private void setitem(int index, FADeviceInfo val) {
    LanveVanPINVOKE.STDDeviceInfoList_setitem(swigCPtr, index, FADeviceInfo.getCPtr(val));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public void AddRange(STDDeviceInfoList values) {
    LanveVanPINVOKE.STDDeviceInfoList_AddRange(swigCPtr, STDDeviceInfoList.getCPtr(values));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public STDDeviceInfoList GetRange(int index, int count) {
    IntPtr cPtr = LanveVanPINVOKE.STDDeviceInfoList_GetRange(swigCPtr, index, count);
    // A zero pointer from the native call yields null rather than a wrapper. Otherwise the new
    // list is owned by the returned wrapper.
    STDDeviceInfoList ret = (cPtr == IntPtr.Zero) ? null : new STDDeviceInfoList(cPtr, true);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public void Insert(int index, FADeviceInfo x) {
    LanveVanPINVOKE.STDDeviceInfoList_Insert(swigCPtr, index, FADeviceInfo.getCPtr(x));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public void InsertRange(int index, STDDeviceInfoList values) {
    LanveVanPINVOKE.STDDeviceInfoList_InsertRange(swigCPtr, index, STDDeviceInfoList.getCPtr(values));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public void RemoveAt(int index) {
    LanveVanPINVOKE.STDDeviceInfoList_RemoveAt(swigCPtr, index);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public void RemoveRange(int index, int count) {
    LanveVanPINVOKE.STDDeviceInfoList_RemoveRange(swigCPtr, index, count);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public static STDDeviceInfoList Repeat(FADeviceInfo value, int count) {
    IntPtr cPtr = LanveVanPINVOKE.STDDeviceInfoList_Repeat(FADeviceInfo.getCPtr(value), count);
    // Static, so no existing list is involved. The new list holds count copies of value.
    STDDeviceInfoList ret = (cPtr == IntPtr.Zero) ? null : new STDDeviceInfoList(cPtr, true);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public void Reverse() {
    LanveVanPINVOKE.STDDeviceInfoList_Reverse__SWIG_0(swigCPtr);
  }

  public void Reverse(int index, int count) {
    // Any error the native call records for index or count is rethrown here as the pending
    // exception.
    LanveVanPINVOKE.STDDeviceInfoList_Reverse__SWIG_1(swigCPtr, index, count);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  public void SetRange(int index, STDDeviceInfoList values) {
    LanveVanPINVOKE.STDDeviceInfoList_SetRange(swigCPtr, index, STDDeviceInfoList.getCPtr(values));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

    /// <summary>
    /// Walks the list by index and detects changes only by comparing the current Count with the
    /// Count recorded at creation.
    /// </summary>
    public sealed class STDDeviceInfoListEnumerator : IEnumerator, IEnumerator<FADeviceInfo>, IDisposable
    {
      private STDDeviceInfoList collectionRef;
      /// <summary>
      /// -1 means MoveNext has not yet succeeded since creation, Reset or Dispose.
      /// </summary>
      private int currentIndex;
      /// <summary>
      /// Null whenever there is no valid current element, which Current treats as an error.
      /// </summary>
      private object currentObject;
      private int currentSize;

      public STDDeviceInfoListEnumerator(STDDeviceInfoList collection) {
        collectionRef = collection;
        currentIndex = -1;
        currentObject = null;
        // Snapshot used by MoveNext and Reset to notice that elements were added or removed.
        currentSize = collectionRef.Count;
      }

      // Type-safe iterator Current
      public FADeviceInfo Current {
        get {
          // Current throws before the first successful MoveNext and after any MoveNext that
          // returned false.
          if (currentIndex == -1)
            throw new InvalidOperationException("Enumeration not started.");
          if (currentIndex > currentSize - 1)
            throw new InvalidOperationException("Enumeration finished.");
          if (currentObject == null)
            throw new InvalidOperationException("Collection modified.");
          return (FADeviceInfo)currentObject;
        }
      }

      // Type-unsafe IEnumerator.Current
      object IEnumerator.Current {
        get {
          return Current;
        }
      }

      public bool MoveNext() {
        int size = collectionRef.Count;
        // Example: the snapshot is 3 and three MoveNext calls reach index 2. The fourth call sees
        // 3 < 3 fail and returns false. An Add during the walk makes size differ from 3, and the
        // next call returns false.
        bool moveOkay = (currentIndex+1 < size) && (size == currentSize);
        if (moveOkay) {
          currentIndex++;
          // Uses the indexer, so each current element is a non-owning view into the native list.
          currentObject = collectionRef[currentIndex];
        } else {
          // Clearing the object here is what makes Current throw once the walk has ended or a
          // change was seen.
          currentObject = null;
        }
        return moveOkay;
      }

      public void Reset() {
        currentIndex = -1;
        currentObject = null;
        // The position is reset before the check, so even when Reset throws, the enumerator is
        // already back before the first element.
        if (collectionRef.Count != currentSize) {
          throw new InvalidOperationException("Collection modified.");
        }
      }

      public void Dispose() {
        currentIndex = -1;
        currentObject = null;
      }
    }
}

}
