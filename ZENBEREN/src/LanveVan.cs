/*
 * Gives managed code static access to a native camera and image library through the entry points
 * in LanveVanPINVOKE. Each method unwraps its managed proxy arguments with getCPtr, makes one
 * native call, and then either returns the plain result or wraps a returned native pointer in a
 * new proxy object. Errors come back by one of two routes. The camera-by-name helpers, the string
 * and stream conversions and the image functions rethrow an error stored in SWIGPendingException.
 * The handle-level FA* and GenApi_ functions, the pixel-format queries and the remaining calls
 * pass back only the native return value. Apart from the static readonly fields read once when the
 * type initializes, the class keeps no state between calls.
 */
namespace ZENBEREN {
using System;

/// <summary>
/// Static facade with no instance members: every member below is static, so callers use
/// LanveVan.Method(...) and never construct it. Native objects are reached through proxy types such
/// as FACamera and SWIGTYPE_p_FANodeHandle_, whose getCPtr supplies the handle actually sent across
/// the boundary.
/// </summary>
public class LanveVan {
  /// <summary>
  /// Allocates a native block of nelements bytes and returns a pointer wrapper, or null when the
  /// native side returns IntPtr.Zero, so test for null before use. The wrapper is built with false
  /// as its second argument and nothing in this class frees it; pair each successful call with
  /// exactly one delete_uint8Array. nelements is passed unchecked, so zero or negative counts are
  /// handled, or not, by native code.
  /// </summary>
  public static SWIGTYPE_p_unsigned_char new_uint8Array(int nelements) {
    IntPtr cPtr = LanveVanPINVOKE.new_uint8Array(nelements);
    // Testing for IntPtr.Zero before wrapping lets callers use a plain null check instead of
    // holding a wrapper around a zero address.
    SWIGTYPE_p_unsigned_char ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_unsigned_char(cPtr, false);
    return ret;
  }

  /// <summary>
  /// Frees the native block behind ary by passing its raw address. The wrapper object itself is not
  /// changed here and still holds the old address afterwards, so any later getitem, setitem or
  /// second delete on it would reach memory that has already been released.
  /// </summary>
  public static void delete_uint8Array(SWIGTYPE_p_unsigned_char ary) {
    LanveVanPINVOKE.delete_uint8Array(SWIGTYPE_p_unsigned_char.getCPtr(ary));
  }

  /// <summary>
  /// Reads the byte at index straight from the native block; this layer does no range check. For a
  /// block made by new_uint8Array(4), valid indexes are 0 to 3, and index 4 or -1 falls outside the
  /// allocation.
  /// </summary>
  public static byte uint8Array_getitem(SWIGTYPE_p_unsigned_char ary, int index) {
    byte ret = LanveVanPINVOKE.uint8Array_getitem(SWIGTYPE_p_unsigned_char.getCPtr(ary), index);
    return ret;
  }

  /// <summary>
  /// Writes value at index in the native block, under the same 0..nelements-1 rule as
  /// uint8Array_getitem and only between the matching new_uint8Array and delete_uint8Array calls.
  /// </summary>
  public static void uint8Array_setitem(SWIGTYPE_p_unsigned_char ary, int index, byte value) {
    LanveVanPINVOKE.uint8Array_setitem(SWIGTYPE_p_unsigned_char.getCPtr(ary), index, value);
  }

  /// <summary>
  /// Asks the native layer for the devices reachable through the given transport-layer object. The
  /// result is always a new FADeviceInfoList wrapper, built with true, even if the native pointer
  /// is zero, and no pending-exception check follows, so an enumeration failure shows only in the
  /// contents of the returned list.
  /// </summary>
  public static FADeviceInfoList EnumerateDevices(FATLayer inobj) {
    FADeviceInfoList ret = new FADeviceInfoList(LanveVanPINVOKE.EnumerateDevices(FATLayer.getCPtr(inobj)), true);
    return ret;
  }

  /// <summary>
  /// Converts a .NET string into a native gcstring and wraps it with true. The wrapper is created
  /// before the pending check, so when a native error is pending the new gcstring object is simply
  /// dropped and the caller gets the exception instead of a value.
  /// </summary>
  public static gcstring STD2ZENBERENString(string instr) {
    gcstring ret = new gcstring(LanveVanPINVOKE.STD2ZENBERENString(instr), true);
    // An error raised during the native call is parked in SWIGPendingException instead of crossing
    // the boundary; this line turns it into a managed exception, and ret is discarded.
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Reads the text of a native gcstring back into a .NET string. instr must still refer to a live
  /// native object while the call runs, because only its raw address is handed over.
  /// </summary>
  public static string ZENBEREN2STDString(gcstring instr) {
    string ret = LanveVanPINVOKE.ZENBEREN2STDString(gcstring.getCPtr(instr));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Builds a new FA-side device list from a STD-side list and returns it wrapped with true. The
  /// input wrapper is only read through its handle here, and no pending check follows, so a failed
  /// conversion is not reported as an exception.
  /// </summary>
  public static FADeviceInfoList STD2ZENBERENDeviceInfoList(STDDeviceInfoList inobj) {
    FADeviceInfoList ret = new FADeviceInfoList(LanveVanPINVOKE.STD2ZENBERENDeviceInfoList(STDDeviceInfoList.getCPtr(inobj)), true);
    return ret;
  }

  /// <summary>
  /// Reverse of STD2ZENBERENDeviceInfoList: returns a new STDDeviceInfoList wrapper, again built
  /// with true and without a null or pending-exception check.
  /// </summary>
  public static STDDeviceInfoList ZENBEREN2STDDeviceInfoList(FADeviceInfoList inobj) {
    STDDeviceInfoList ret = new STDDeviceInfoList(LanveVanPINVOKE.ZENBEREN2STDDeviceInfoList(FADeviceInfoList.getCPtr(inobj)), true);
    return ret;
  }

  /// <summary>
  /// Fetches one grab result from the camera, passing usec through unchanged as an unsigned 64-bit
  /// value. The FAGrabResultPtr wrapper is always created, and no pending check follows, so a
  /// failed or empty retrieval appears neither as null nor as an exception and must be detected
  /// from the returned object.
  /// </summary>
  public static FAGrabResultPtr RetrieveGrabResult(FACamera camera, ulong usec) {
    FAGrabResultPtr ret = new FAGrabResultPtr(LanveVanPINVOKE.RetrieveGrabResult(FACamera.getCPtr(camera), usec), true);
    return ret;
  }

  /// <summary>
  /// Sets a boolean feature that the camera looks up by nodename. Failure can surface two ways: as
  /// the int the native call returns, or as a managed exception raised by the pending check, so
  /// callers that care about errors must handle both.
  /// </summary>
  public static int setBooleanValue(FACamera camera, string nodename, bool value) {
    int ret = LanveVanPINVOKE.setBooleanValue(FACamera.getCPtr(camera), nodename, value);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Only a bool comes back, so the pending-exception check is the only error route. A return of
  /// false may be the node's real value and does not by itself signal a problem.
  /// </summary>
  public static bool getBooleanValue(FACamera camera, string nodename) {
    bool ret = LanveVanPINVOKE.getBooleanValue(FACamera.getCPtr(camera), nodename);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns the long for the enumeration node named nodename; a missing or unreadable node is
  /// reported only through the exception path, because the long carries no separate status.
  /// </summary>
  public static long getEnumEntryValue(FACamera camera, string nodename) {
    long ret = LanveVanPINVOKE.getEnumEntryValue(FACamera.getCPtr(camera), nodename);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Like getEnumEntryValue but also names the entry, so the native side resolves both strings.
  /// Both names must match what the device exposes, and a mismatch surfaces through the pending
  /// check rather than through the return value.
  /// </summary>
  public static long getEnumEntryByNameValue(FACamera camera, string nodename, string entryname) {
    long ret = LanveVanPINVOKE.getEnumEntryByNameValue(FACamera.getCPtr(camera), nodename, entryname);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Writes the enumeration by its integer value rather than by entry name. It follows the same
  /// int-plus-exception error pattern as setBooleanValue, and the long is passed unchanged.
  /// </summary>
  public static int setEnumerationIntValue(FACamera camera, string nodename, long value) {
    int ret = LanveVanPINVOKE.setEnumerationIntValue(FACamera.getCPtr(camera), nodename, value);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Reads the enumeration back as the same kind of integer that setEnumerationIntValue writes, so
  /// one value can be saved and later restored through this pair.
  /// </summary>
  public static long getEnumerationIntValue(FACamera camera, string nodename) {
    long ret = LanveVanPINVOKE.getEnumerationIntValue(FACamera.getCPtr(camera), nodename);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns the enumeration's current value as text from native code; use getEnumerationIntValue
  /// when a number is needed for comparison.
  /// </summary>
  public static string EnumerationToString(FACamera camera, string nodename) {
    string ret = LanveVanPINVOKE.EnumerationToString(FACamera.getCPtr(camera), nodename);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Sets a float feature by name. The range and step a device accepts can be read first with
  /// getFloatMin, getFloatMax and getFloatInc, so out-of-range values can be corrected by the
  /// caller before this call rather than left to the exception path.
  /// </summary>
  public static int setFloatValue(FACamera camera, string nodename, double value) {
    int ret = LanveVanPINVOKE.setFloatValue(FACamera.getCPtr(camera), nodename, value);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Reads the current float value of nodename; errors surface only through the pending check,
  /// since a double has no spare value for failure.
  /// </summary>
  public static double getFloatValue(FACamera camera, string nodename) {
    double ret = LanveVanPINVOKE.getFloatValue(FACamera.getCPtr(camera), nodename);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Upper bound of the float node as reported by native code. Pair it with getFloatMin to clamp a
  /// requested value: with min 0.5 and max 20.0, a request of 25.0 becomes 20.0 before
  /// setFloatValue is called.
  /// </summary>
  public static double getFloatMax(FACamera camera, string nodename) {
    double ret = LanveVanPINVOKE.getFloatMax(FACamera.getCPtr(camera), nodename);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Lower bound of the float node, read fresh from native code on each call; this class caches
  /// nothing, so bounds that change on the device are seen on the next call.
  /// </summary>
  public static double getFloatMin(FACamera camera, string nodename) {
    double ret = LanveVanPINVOKE.getFloatMin(FACamera.getCPtr(camera), nodename);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Step size of the float node as reported by native code. A caller snapping to it computes min +
  /// round((v - min) / inc) * inc; with min 10.0, inc 0.5 and v 37.3 that gives 10.0 + 55 * 0.5 =
  /// 37.5.
  /// </summary>
  public static double getFloatInc(FACamera camera, string nodename) {
    double ret = LanveVanPINVOKE.getFloatInc(FACamera.getCPtr(camera), nodename);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Sets an integer feature by name, using a 64-bit value. Same dual error route as the other
  /// setters: an int result and a possible managed exception.
  /// </summary>
  public static int setIntegerValue(FACamera camera, string nodename, long value) {
    int ret = LanveVanPINVOKE.setIntegerValue(FACamera.getCPtr(camera), nodename, value);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Reads the integer node's current value as a long; failures arrive only as exceptions from the
  /// pending check.
  /// </summary>
  public static long getIntegerValue(FACamera camera, string nodename) {
    long ret = LanveVanPINVOKE.getIntegerValue(FACamera.getCPtr(camera), nodename);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Upper bound for setIntegerValue. Together with getIntegerMin and getIntegerInc a caller can
  /// keep requests on the grid: min 16, max 4096, inc 16 and a request of 1000 gives 16 + floor(984
  /// / 16) * 16 = 16 + 61 * 16 = 992.
  /// </summary>
  public static long getIntegerMax(FACamera camera, string nodename) {
    long ret = LanveVanPINVOKE.getIntegerMax(FACamera.getCPtr(camera), nodename);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Lower bound of the integer node, read from native code on every call.
  /// </summary>
  public static long getIntegerMin(FACamera camera, string nodename) {
    long ret = LanveVanPINVOKE.getIntegerMin(FACamera.getCPtr(camera), nodename);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Step between valid values of the integer node; used with the min as shown for getIntegerMax.
  /// </summary>
  public static long getIntegerInc(FACamera camera, string nodename) {
    long ret = LanveVanPINVOKE.getIntegerInc(FACamera.getCPtr(camera), nodename);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Writes a string feature by name; the .NET string goes to native code as it is, with no length
  /// check in this layer.
  /// </summary>
  public static int setStringValue(FACamera camera, string nodename, string value) {
    int ret = LanveVanPINVOKE.setStringValue(FACamera.getCPtr(camera), nodename, value);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns the string feature as a .NET string built from the native result.
  /// </summary>
  public static string getStringValue(FACamera camera, string nodename) {
    string ret = LanveVanPINVOKE.getStringValue(FACamera.getCPtr(camera), nodename);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Runs a command node by name. With no return value, the pending-exception check is the only
  /// sign that the command failed.
  /// </summary>
  public static void Execute(FACamera camera, string nodename) {
    LanveVanPINVOKE.Execute(FACamera.getCPtr(camera), nodename);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Reports whether the named node can be read now. Checking it before a getter lets a caller
  /// avoid the exception path for nodes that are present but not currently readable.
  /// </summary>
  public static bool IsNodeReadable(FACamera camera, string nodename) {
    bool ret = LanveVanPINVOKE.IsNodeReadable(FACamera.getCPtr(camera), nodename);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Reports whether the named node can be written now; calling it before setIntegerValue,
  /// setFloatValue and the other setters avoids relying on their exceptions for that case.
  /// </summary>
  public static bool IsNodeWritable(FACamera camera, string nodename) {
    bool ret = LanveVanPINVOKE.IsNodeWritable(FACamera.getCPtr(camera), nodename);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Reports whether the named node is implemented by the device, as distinct from whether it can
  /// be read or written at this moment.
  /// </summary>
  public static bool IsNodeImplemented(FACamera camera, string nodename) {
    bool ret = LanveVanPINVOKE.IsNodeImplemented(FACamera.getCPtr(camera), nodename);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Reports whether the named node is available; like the other Is* checks it can itself throw
  /// through the pending check, for example when the lookup fails natively.
  /// </summary>
  public static bool IsNodeAvailable(FACamera camera, string nodename) {
    bool ret = LanveVanPINVOKE.IsNodeAvailable(FACamera.getCPtr(camera), nodename);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Reads a node's name straight from a native node pointer rather than from a camera and name. No
  /// pending check follows, so native errors here are not turned into exceptions.
  /// </summary>
  public static string GetNodeName(SWIGTYPE_p_GenApi__INode node) {
    string ret = LanveVanPINVOKE.GetNodeName(SWIGTYPE_p_GenApi__INode.getCPtr(node));
    return ret;
  }

  /// <summary>
  /// Returns the node's description text from the native node pointer, with the same no-exception
  /// behavior as GetNodeName.
  /// </summary>
  public static string GetNodeDescription(SWIGTYPE_p_GenApi__INode node) {
    string ret = LanveVanPINVOKE.GetNodeDescription(SWIGTYPE_p_GenApi__INode.getCPtr(node));
    return ret;
  }

  /// <summary>
  /// Returns the node's display name from the native node pointer; this may differ from the name
  /// returned by GetNodeName.
  /// </summary>
  public static string GetNodeDisplayName(SWIGTYPE_p_GenApi__INode node) {
    string ret = LanveVanPINVOKE.GetNodeDisplayName(SWIGTYPE_p_GenApi__INode.getCPtr(node));
    return ret;
  }

  /// <summary>
  /// Returns the device name associated with the native node pointer, under the same rules as the
  /// other GetNode* helpers.
  /// </summary>
  public static string GetNodeDeviceName(SWIGTYPE_p_GenApi__INode node) {
    string ret = LanveVanPINVOKE.GetNodeDeviceName(SWIGTYPE_p_GenApi__INode.getCPtr(node));
    return ret;
  }

  /// <summary>
  /// Checks by name whether the node exists on the camera; unlike the GetNode* helpers it runs the
  /// pending-exception check afterwards.
  /// </summary>
  public static bool IsNodeExist(FACamera camera, string nodename) {
    bool ret = LanveVanPINVOKE.IsNodeExist(FACamera.getCPtr(camera), nodename);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Starts the handle-level path: gets the camera's node map as an opaque handle wrapper, or null
  /// for a zero pointer. The wrapper is built with false, and the handle is the input for the
  /// GenApi_FANodeMap* and FANodeMap* functions below.
  /// </summary>
  public static SWIGTYPE_p_FANodeMapHandle_ GenApi_GetNodeMap(FACamera camera) {
    IntPtr cPtr = LanveVanPINVOKE.GenApi_GetNodeMap(FACamera.getCPtr(camera));
    SWIGTYPE_p_FANodeMapHandle_ ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_FANodeMapHandle_(cPtr, false);
    return ret;
  }

  /// <summary>
  /// Looks up one node in the map by name and returns its handle wrapper, or null when the native
  /// side finds nothing and returns zero. This is the null-returning counterpart of
  /// FANodeMapGetNode, which reports through an int status instead.
  /// </summary>
  public static SWIGTYPE_p_FANodeHandle_ GenApi_FANodeMapGetNode(SWIGTYPE_p_FANodeMapHandle_ mapHandle, string name) {
    IntPtr cPtr = LanveVanPINVOKE.GenApi_FANodeMapGetNode(SWIGTYPE_p_FANodeMapHandle_.getCPtr(mapHandle), name);
    SWIGTYPE_p_FANodeHandle_ ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_FANodeHandle_(cPtr, false);
    return ret;
  }

  /// <summary>
  /// Gets a node by position. The index is a uint while FANodeMapGetNumNodes reports its count
  /// through an unsigned 64-bit pointer, so positions above uint.MaxValue cannot be addressed here.
  /// With a count of 3, valid indexes are 0, 1 and 2.
  /// </summary>
  public static SWIGTYPE_p_FANodeHandle_ GenApi_FANodeMapGetNodeByIndex(SWIGTYPE_p_FANodeMapHandle_ mapHandle, uint index) {
    IntPtr cPtr = LanveVanPINVOKE.GenApi_FANodeMapGetNodeByIndex(SWIGTYPE_p_FANodeMapHandle_.getCPtr(mapHandle), index);
    SWIGTYPE_p_FANodeHandle_ ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_FANodeHandle_(cPtr, false);
    return ret;
  }

  /// <summary>
  /// Returns the enumeration entry at index as a node handle, or null. Take the entry count from
  /// FAEnumerationGetNumEntries first to keep index in range.
  /// </summary>
  public static SWIGTYPE_p_FANodeHandle_ GenApi_FAEnumerationGetEntryByIndex(SWIGTYPE_p_FANodeHandle_ nodeHandle, uint index) {
    IntPtr cPtr = LanveVanPINVOKE.GenApi_FAEnumerationGetEntryByIndex(SWIGTYPE_p_FANodeHandle_.getCPtr(nodeHandle), index);
    SWIGTYPE_p_FANodeHandle_ ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_FANodeHandle_(cPtr, false);
    return ret;
  }

  /// <summary>
  /// Finds an enumeration entry by its name; a zero native pointer becomes null, so a misspelled
  /// entry name yields null rather than an exception.
  /// </summary>
  public static SWIGTYPE_p_FANodeHandle_ GenApi_FAEnumerationGetEntryByName(SWIGTYPE_p_FANodeHandle_ nodeHandle, string name) {
    IntPtr cPtr = LanveVanPINVOKE.GenApi_FAEnumerationGetEntryByName(SWIGTYPE_p_FANodeHandle_.getCPtr(nodeHandle), name);
    SWIGTYPE_p_FANodeHandle_ ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_FANodeHandle_(cPtr, false);
    return ret;
  }

  /// <summary>
  /// Returns the entry currently selected in the enumeration node, or null. The result is a node
  /// handle, so its text and value come from GenApi_FAEnumEntryGetSymbolic or FAEnumEntryGetValue.
  /// </summary>
  public static SWIGTYPE_p_FANodeHandle_ GenApi_FAEnumerationGetCurrentEntry(SWIGTYPE_p_FANodeHandle_ nodeHandle) {
    IntPtr cPtr = LanveVanPINVOKE.GenApi_FAEnumerationGetCurrentEntry(SWIGTYPE_p_FANodeHandle_.getCPtr(nodeHandle));
    SWIGTYPE_p_FANodeHandle_ ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_FANodeHandle_(cPtr, false);
    return ret;
  }

  /// <summary>
  /// Returns the feature at index within a category node, or null. The count comes from
  /// FACategoryGetNumFeatures, and a zero result lets callers stop walking on null.
  /// </summary>
  public static SWIGTYPE_p_FANodeHandle_ GenApi_FACategoryGetFeatureByIndex(SWIGTYPE_p_FANodeHandle_ nodeHandle, uint index) {
    IntPtr cPtr = LanveVanPINVOKE.GenApi_FACategoryGetFeatureByIndex(SWIGTYPE_p_FANodeHandle_.getCPtr(nodeHandle), index);
    SWIGTYPE_p_FANodeHandle_ ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_FANodeHandle_(cPtr, false);
    return ret;
  }

  /// <summary>
  /// Returns the node's name directly as a .NET string. bufLen is passed as a pointer wrapper for a
  /// native 64-bit length, not as a number, and no pending check follows.
  /// </summary>
  public static string GenApi_FANodeGetName(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_unsigned___int64 bufLen) {
    string ret = LanveVanPINVOKE.GenApi_FANodeGetName(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Tooltip text of the node, returned the same way as GenApi_FANodeGetName, with a length passed
  /// by pointer.
  /// </summary>
  public static string GenApi_FANodeGetToolTip(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_unsigned___int64 bufLen) {
    string ret = LanveVanPINVOKE.GenApi_FANodeGetToolTip(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Description text of the node, following the same string-return and bufLen pattern as the other
  /// GenApi_FANodeGet* calls.
  /// </summary>
  public static string GenApi_FANodeGetDescription(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_unsigned___int64 bufLen) {
    string ret = LanveVanPINVOKE.GenApi_FANodeGetDescription(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Display name of the node, again returned as a string, with the length passed through the
  /// pointer wrapper.
  /// </summary>
  public static string GenApi_FANodeGetDisplayName(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_unsigned___int64 bufLen) {
    string ret = LanveVanPINVOKE.GenApi_FANodeGetDisplayName(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Returns the node's value rendered as text; use the typed FAInteger*, FAFloat* and similar
  /// calls when a numeric value is needed.
  /// </summary>
  public static string GenApi_FANodeToString(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_unsigned___int64 bufLen) {
    string ret = LanveVanPINVOKE.GenApi_FANodeToString(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Same as GenApi_FANodeToString, but also forwards verify to native code unchanged.
  /// </summary>
  public static string GenApi_FANodeToStringEx(SWIGTYPE_p_FANodeHandle_ handle, bool verify, SWIGTYPE_p_unsigned___int64 bufLen) {
    string ret = LanveVanPINVOKE.GenApi_FANodeToStringEx(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), verify, SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Unit text of an integer node; the handle should refer to an integer node, as the name pairs it
  /// with the FAInteger* functions.
  /// </summary>
  public static string GenApi_FAIntegerGetUnit(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_unsigned___int64 bufLen) {
    string ret = LanveVanPINVOKE.GenApi_FAIntegerGetUnit(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Unit text of a float node, the float counterpart of GenApi_FAIntegerGetUnit.
  /// </summary>
  public static string GenApi_FAFloatGetUnit(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_unsigned___int64 bufLen) {
    string ret = LanveVanPINVOKE.GenApi_FAFloatGetUnit(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Value of a string node, returned directly rather than through a caller-supplied buffer as in
  /// FAStringGetValue.
  /// </summary>
  public static string GenApi_FAStringGetValue(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_unsigned___int64 bufLen) {
    string ret = LanveVanPINVOKE.GenApi_FAStringGetValue(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// String node value with verify forwarded, the string-returning form of FAStringGetValueEx.
  /// </summary>
  public static string GenApi_FAStringGetValueEx(SWIGTYPE_p_FANodeHandle_ handle, bool verify, SWIGTYPE_p_unsigned___int64 bufLen) {
    string ret = LanveVanPINVOKE.GenApi_FAStringGetValueEx(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), verify, SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Symbolic text of an enumeration entry handle, such as one from
  /// GenApi_FAEnumerationGetCurrentEntry.
  /// </summary>
  public static string GenApi_FAEnumEntryGetSymbolic(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_unsigned___int64 bufLen) {
    string ret = LanveVanPINVOKE.GenApi_FAEnumEntryGetSymbolic(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Returns the native layer's last error text as a string. It is the readable companion of the
  /// int codes returned by the FA* functions, so call it right after the failing call, before
  /// another native call can replace the text.
  /// </summary>
  public static string GenApi_FAGenApiCGetLastErrorMessage(SWIGTYPE_p_unsigned___int64 pBufLen) {
    string ret = LanveVanPINVOKE.GenApi_FAGenApiCGetLastErrorMessage(SWIGTYPE_p_unsigned___int64.getCPtr(pBufLen));
    return ret;
  }

  /// <summary>
  /// Pixel-format helpers like this one cast the PfncFormat enum to int. A C# enum cast never
  /// validates, so an undeclared value is passed through as it is and is judged only by native
  /// code.
  /// </summary>
  public static string GetPixelFormatName(PfncFormat format) {
    string ret = LanveVanPINVOKE.GetPixelFormatName((int)format);
    return ret;
  }

  /// <summary>
  /// Returns the description text for the format code, with the same unchecked int cast.
  /// </summary>
  public static string GetPixelFormatDescription(PfncFormat format) {
    string ret = LanveVanPINVOKE.GetPixelFormatDescription((int)format);
    return ret;
  }

  /// <summary>
  /// Asks native code whether the format is RGBA. The parameter is named arg0 but is used exactly
  /// like type in the neighboring helpers.
  /// </summary>
  public static bool isRGBA(PfncFormat arg0) {
    bool ret = LanveVanPINVOKE.isRGBA((int)arg0);
    return ret;
  }

  /// <summary>
  /// Native RGB test on the format code.
  /// </summary>
  public static bool isRGB(PfncFormat arg0) {
    bool ret = LanveVanPINVOKE.isRGB((int)arg0);
    return ret;
  }

  /// <summary>
  /// Native BGRA test, the channel-order counterpart of isRGBA.
  /// </summary>
  public static bool isBGRA(PfncFormat arg0) {
    bool ret = LanveVanPINVOKE.isBGRA((int)arg0);
    return ret;
  }

  /// <summary>
  /// Native BGR test, the channel-order counterpart of isRGB.
  /// </summary>
  public static bool isBGR(PfncFormat arg0) {
    bool ret = LanveVanPINVOKE.isBGR((int)arg0);
    return ret;
  }

  /// <summary>
  /// Native monochrome test on the format code.
  /// </summary>
  public static bool isMono(PfncFormat arg0) {
    bool ret = LanveVanPINVOKE.isMono((int)arg0);
    return ret;
  }

  /// <summary>
  /// Native YUV test on the format code.
  /// </summary>
  public static bool isYUV(PfncFormat arg0) {
    bool ret = LanveVanPINVOKE.isYUV((int)arg0);
    return ret;
  }

  /// <summary>
  /// Lets a caller test an int-derived PfncFormat before using it with the other helpers, since the
  /// cast itself accepts any value.
  /// </summary>
  public static bool isPixelTypeValid(PfncFormat type) {
    bool ret = LanveVanPINVOKE.isPixelTypeValid((int)type);
    return ret;
  }

  /// <summary>
  /// Native test for a packed layout; see getUnpackedType for the related unpacked format.
  /// </summary>
  public static bool isPacked(PfncFormat type) {
    bool ret = LanveVanPINVOKE.isPacked((int)type);
    return ret;
  }

  /// <summary>
  /// Returns a uint from native code for the format's planar layout.
  /// </summary>
  public static uint getPlanar(PfncFormat type) {
    uint ret = LanveVanPINVOKE.getPlanar((int)type);
    return ret;
  }

  /// <summary>
  /// Bits per pixel for the format, as a uint computed by native code.
  /// </summary>
  public static uint getBitPerPixel(PfncFormat type) {
    uint ret = LanveVanPINVOKE.getBitPerPixel((int)type);
    return ret;
  }

  /// <summary>
  /// Buffer size for a width by height image in this format. The result is a uint, so this
  /// signature cannot express sizes above 4294967295 bytes.
  /// </summary>
  public static uint getBufferSize(PfncFormat type, uint width, uint height) {
    uint ret = LanveVanPINVOKE.getBufferSize((int)type, width, height);
    return ret;
  }

  /// <summary>
  /// Casts the native int back to PfncFormat. A value the enum does not declare still converts
  /// without error, and Enum.IsDefined would then return false.
  /// </summary>
  public static PfncFormat getUnpackedType(PfncFormat type) {
    PfncFormat ret = (PfncFormat)LanveVanPINVOKE.getUnpackedType((int)type);
    return ret;
  }

  /// <summary>
  /// Samples per pixel for the format, as reported by native code.
  /// </summary>
  public static uint getSamplesPerPixel(PfncFormat type) {
    uint ret = LanveVanPINVOKE.getSamplesPerPixel((int)type);
    return ret;
  }

  /// <summary>
  /// Row stride with explicit padding; paddingX reaches native code as a separate argument through
  /// its own entry point.
  /// </summary>
  public static uint computeStride(PfncFormat type, uint width, uint paddingX) {
    uint ret = LanveVanPINVOKE.computeStride__SWIG_0((int)type, width, paddingX);
    return ret;
  }

  /// <summary>
  /// Two-argument overload that calls a different native entry point without paddingX, so any
  /// padding it applies is decided natively, not here.
  /// </summary>
  public static uint computeStride(PfncFormat type, uint width) {
    uint ret = LanveVanPINVOKE.computeStride__SWIG_1((int)type, width);
    return ret;
  }

  /// <summary>
  /// Native test on how a packed format orders its bits.
  /// </summary>
  public static bool isPackedInLsbFormat(PfncFormat type) {
    bool ret = LanveVanPINVOKE.isPackedInLsbFormat((int)type);
    return ret;
  }

  /// <summary>
  /// Native Bayer-pattern test on the format code.
  /// </summary>
  public static bool isBayer(PfncFormat type) {
    bool ret = LanveVanPINVOKE.isBayer((int)type);
    return ret;
  }

  /// <summary>
  /// Native color test on the format code.
  /// </summary>
  public static bool isColorImage(PfncFormat type) {
    bool ret = LanveVanPINVOKE.isColorImage((int)type);
    return ret;
  }

  /// <summary>
  /// Bit depth for the format from native code; it is a separate query from getBitPerPixel.
  /// </summary>
  public static uint getBitDepth(PfncFormat type) {
    uint ret = LanveVanPINVOKE.getBitDepth((int)type);
    return ret;
  }

  /// <summary>
  /// Passes source and line to native code. Unlike most string-taking wrappers here, no
  /// pending-exception check follows, so nothing raised by the call is converted into a managed
  /// exception by this method.
  /// </summary>
  public static void ThrowBadAlloc(string source, int line) {
    LanveVanPINVOKE.ThrowBadAlloc(source, line);
  }

  /// <summary>
  /// Reads a line from a native stream into str, using the native default delimiter. The returned
  /// stream is a new wrapper object, built with false, on every call, so comparing it to is_ by
  /// reference is always false even when both refer to the same native stream.
  /// </summary>
  public static SWIGTYPE_p_std__istream getline(SWIGTYPE_p_std__istream is_, gcstring str) {
    SWIGTYPE_p_std__istream ret = new SWIGTYPE_p_std__istream(LanveVanPINVOKE.getline__SWIG_0(SWIGTYPE_p_std__istream.getCPtr(is_), gcstring.getCPtr(str)), false);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Same as the two-argument getline but with an explicit delimiter, forwarded unchanged, and a
  /// different native entry point.
  /// </summary>
  public static SWIGTYPE_p_std__istream getline(SWIGTYPE_p_std__istream is_, gcstring str, char delim) {
    SWIGTYPE_p_std__istream ret = new SWIGTYPE_p_std__istream(LanveVanPINVOKE.getline__SWIG_1(SWIGTYPE_p_std__istream.getCPtr(is_), gcstring.getCPtr(str), delim), false);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Thin native call with no return value and no exception check, so a failure inside it is not
  /// reported by this method.
  /// </summary>
  public static void FAInitialize() {
    LanveVanPINVOKE.FAInitialize();
  }

  /// <summary>
  /// Counterpart of FAInitialize with the same silent behavior. After it runs, proxies obtained
  /// earlier still hold their native addresses; this class does not clear them.
  /// </summary>
  public static void FATerminate() {
    LanveVanPINVOKE.FATerminate();
  }

  /// <summary>
  /// Image functions take in_ and out_ as native handles and return the native int result. They
  /// also run the pending check, so failure can arrive as that int or as an exception.
  /// </summary>
  public static int histEqual(FAImage in_, FAImage out_) {
    int ret = LanveVanPINVOKE.histEqual(FAImage.getCPtr(in_), FAImage.getCPtr(out_));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Passes fmin and fmax unchanged as uints; this layer does not check that fmin is below fmax.
  /// </summary>
  public static int histStretch(FAImage in_, FAImage out_, uint fmin, uint fmax) {
    int ret = LanveVanPINVOKE.histStretch(FAImage.getCPtr(in_), FAImage.getCPtr(out_), fmin, fmax);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Reads in_ and writes into out_ through native code, in the same two-handle pattern as
  /// histEqual.
  /// </summary>
  public static int ExtractFullPolarQuadrant(FAImage in_, FAImage out_) {
    int ret = LanveVanPINVOKE.ExtractFullPolarQuadrant(FAImage.getCPtr(in_), FAImage.getCPtr(out_));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Selects one quadrant via the PolarizationQuadrant enum, cast to int with no validation, so an
  /// undeclared value reaches native code as it is.
  /// </summary>
  public static int ExtractPolarQuadrant(FAImage in_, FAImage out_, PolarizationQuadrant arg2) {
    int ret = LanveVanPINVOKE.ExtractPolarQuadrant(FAImage.getCPtr(in_), FAImage.getCPtr(out_), (int)arg2);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Produces a processed image from in_ into out_, with the same int-plus-exception error
  /// handling.
  /// </summary>
  public static int CreateGlareReduced(FAImage in_, FAImage out_) {
    int ret = LanveVanPINVOKE.CreateGlareReduced(FAImage.getCPtr(in_), FAImage.getCPtr(out_));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Writes a derived image into out_; out_ must be a valid FAImage whose handle native code can
  /// write to.
  /// </summary>
  public static int CreateAolp(FAImage in_, FAImage out_) {
    int ret = LanveVanPINVOKE.CreateAolp(FAImage.getCPtr(in_), FAImage.getCPtr(out_));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Same two-handle pattern as CreateAolp, producing another derived image in out_.
  /// </summary>
  public static int CreateDolp(FAImage in_, FAImage out_) {
    int ret = LanveVanPINVOKE.CreateDolp(FAImage.getCPtr(in_), FAImage.getCPtr(out_));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Derived image from in_ into out_, with the same error handling as the other Create* functions.
  /// </summary>
  public static int CreateStokesS0(FAImage in_, FAImage out_) {
    int ret = LanveVanPINVOKE.CreateStokesS0(FAImage.getCPtr(in_), FAImage.getCPtr(out_));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Derived image from in_ into out_, with the same error handling as the other Create* functions.
  /// </summary>
  public static int CreateStokesS1(FAImage in_, FAImage out_) {
    int ret = LanveVanPINVOKE.CreateStokesS1(FAImage.getCPtr(in_), FAImage.getCPtr(out_));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Derived image from in_ into out_, with the same error handling as the other Create* functions.
  /// </summary>
  public static int CreateStokesS2(FAImage in_, FAImage out_) {
    int ret = LanveVanPINVOKE.CreateStokesS2(FAImage.getCPtr(in_), FAImage.getCPtr(out_));
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Passes two gradient bounds and two range bounds unchanged as uints; their order and meaning
  /// are checked, if at all, in native code.
  /// </summary>
  public static int CreateHeatmap(FAImage in_, FAImage out_, uint gradient_low, uint gradient_high, uint range_low, uint range_high) {
    int ret = LanveVanPINVOKE.CreateHeatmap(FAImage.getCPtr(in_), FAImage.getCPtr(out_), gradient_low, gradient_high, range_low, range_high);
    if (LanveVanPINVOKE.SWIGPendingException.Pending) throw LanveVanPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Status-code form of node lookup: the handle is written through the pointer-to-pointer wrapper
  /// and the int result reports success or failure. Compare the int with GENAPI_C_ERROR_SUCCESS and
  /// the other error fields at the end of the class.
  /// </summary>
  public static int FANodeMapGetNode(SWIGTYPE_p_FANodeMapHandle_ mapHandle, string name, SWIGTYPE_p_p_FANodeHandle_ nodeHandle) {
    int ret = LanveVanPINVOKE.FANodeMapGetNode(SWIGTYPE_p_FANodeMapHandle_.getCPtr(mapHandle), name, SWIGTYPE_p_p_FANodeHandle_.getCPtr(nodeHandle));
    return ret;
  }

  /// <summary>
  /// Writes the node count through an unsigned 64-bit pointer wrapper; this count bounds the index
  /// given to FANodeMapGetNodeByIndex and GenApi_FANodeMapGetNodeByIndex.
  /// </summary>
  public static int FANodeMapGetNumNodes(SWIGTYPE_p_FANodeMapHandle_ mapHandle, SWIGTYPE_p_unsigned___int64 num) {
    int ret = LanveVanPINVOKE.FANodeMapGetNumNodes(SWIGTYPE_p_FANodeMapHandle_.getCPtr(mapHandle), SWIGTYPE_p_unsigned___int64.getCPtr(num));
    return ret;
  }

  /// <summary>
  /// Index form of the status-code lookup; the same uint-versus-64-bit-count limit applies as for
  /// GenApi_FANodeMapGetNodeByIndex.
  /// </summary>
  public static int FANodeMapGetNodeByIndex(SWIGTYPE_p_FANodeMapHandle_ mapHandle, uint index, SWIGTYPE_p_p_FANodeHandle_ nodeHandle) {
    int ret = LanveVanPINVOKE.FANodeMapGetNodeByIndex(SWIGTYPE_p_FANodeMapHandle_.getCPtr(mapHandle), index, SWIGTYPE_p_p_FANodeHandle_.getCPtr(nodeHandle));
    return ret;
  }

  /// <summary>
  /// Passes ElapsedTime as a long to the map poll; this class supplies no timing of its own.
  /// </summary>
  public static int FANodeMapPoll(SWIGTYPE_p_FANodeMapHandle_ mapHandle, long ElapsedTime) {
    int ret = LanveVanPINVOKE.FANodeMapPoll(SWIGTYPE_p_FANodeMapHandle_.getCPtr(mapHandle), ElapsedTime);
    return ret;
  }

  /// <summary>
  /// Buffer form of the name getter: the text is meant to arrive in buf, with its length passed
  /// through bufLen. GenApi_FANodeGetName returns the same text as a plain string.
  /// </summary>
  public static int FANodeGetName(SWIGTYPE_p_FANodeHandle_ handle, string buf, SWIGTYPE_p_unsigned___int64 bufLen) {
    int ret = LanveVanPINVOKE.FANodeGetName(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), buf, SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Writes the node's namespace through an opaque pointer wrapper and returns the status int.
  /// </summary>
  public static int FANodeGetNameSpace(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p__genapiCNamespace nameSpace) {
    int ret = LanveVanPINVOKE.FANodeGetNameSpace(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p__genapiCNamespace.getCPtr(nameSpace));
    return ret;
  }

  /// <summary>
  /// Visibility arrives as a raw int, not as GenApiCVisibility, so cast it to that enum to compare
  /// with values passed to FANodeImposeVisibility. The out value and the status come back together,
  /// and this wrapper does not relate them.
  /// </summary>
  public static int FANodeGetVisibility(SWIGTYPE_p_FANodeHandle_ handle, out int visibility) {
    int ret = LanveVanPINVOKE.FANodeGetVisibility(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), out visibility);
    return ret;
  }

  /// <summary>
  /// Asks native code to invalidate the node's cached state; only the status int is returned.
  /// </summary>
  public static int FANodeInvalidateNode(SWIGTYPE_p_FANodeHandle_ handle) {
    int ret = LanveVanPINVOKE.FANodeInvalidateNode(SWIGTYPE_p_FANodeHandle_.getCPtr(handle));
    return ret;
  }

  /// <summary>
  /// Writes the caching mode through an opaque pointer wrapper and returns the status int.
  /// </summary>
  public static int FANodeGetCachingMode(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p__genapiCCachingMode cachingMode) {
    int ret = LanveVanPINVOKE.FANodeGetCachingMode(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p__genapiCCachingMode.getCPtr(cachingMode));
    return ret;
  }

  /// <summary>
  /// Writes the polling time through a long-long pointer wrapper and returns the status int.
  /// </summary>
  public static int FANodeGetPollingTime(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_long_long pollingTime) {
    int ret = LanveVanPINVOKE.FANodeGetPollingTime(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_long_long.getCPtr(pollingTime));
    return ret;
  }

  /// <summary>
  /// Buffer form of the tooltip getter; see GenApi_FANodeGetToolTip for the string-returning form.
  /// </summary>
  public static int FANodeGetToolTip(SWIGTYPE_p_FANodeHandle_ handle, string buf, SWIGTYPE_p_unsigned___int64 bufLen) {
    int ret = LanveVanPINVOKE.FANodeGetToolTip(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), buf, SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Buffer form of the description getter, with the same buf and bufLen contract as FANodeGetName.
  /// </summary>
  public static int FANodeGetDescription(SWIGTYPE_p_FANodeHandle_ handle, string buf, SWIGTYPE_p_unsigned___int64 bufLen) {
    int ret = LanveVanPINVOKE.FANodeGetDescription(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), buf, SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Buffer form of the display-name getter, with the same buf and bufLen contract as
  /// FANodeGetName.
  /// </summary>
  public static int FANodeGetDisplayName(SWIGTYPE_p_FANodeHandle_ handle, string buf, SWIGTYPE_p_unsigned___int64 bufLen) {
    int ret = LanveVanPINVOKE.FANodeGetDisplayName(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), buf, SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// cbFn is a native function-pointer wrapper, not a .NET delegate, so a C# lambda cannot be
  /// passed here directly. The callback handle is written through cb and is the value that
  /// FANodeDeregisterCallback takes later.
  /// </summary>
  public static int FANodeRegisterCallback(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_f_p_FANodeHandle___void cbFn, SWIGTYPE_p_p_FACallbackHandle_ cb) {
    int ret = LanveVanPINVOKE.FANodeRegisterCallback(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_f_p_FANodeHandle___void.getCPtr(cbFn), SWIGTYPE_p_p_FACallbackHandle_.getCPtr(cb));
    return ret;
  }

  /// <summary>
  /// Removes a callback using the handle produced by FANodeRegisterCallback for the same node.
  /// </summary>
  public static int FANodeDeregisterCallback(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_FACallbackHandle_ arg1) {
    int ret = LanveVanPINVOKE.FANodeDeregisterCallback(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_FACallbackHandle_.getCPtr(arg1));
    return ret;
  }

  /// <summary>
  /// The access mode enum is cast to int without validation before the native call.
  /// </summary>
  public static int FANodeImposeAccessMode(SWIGTYPE_p_FANodeHandle_ nodeHandle, GenApiCAccessMode imposedAccessMode) {
    int ret = LanveVanPINVOKE.FANodeImposeAccessMode(SWIGTYPE_p_FANodeHandle_.getCPtr(nodeHandle), (int)imposedAccessMode);
    return ret;
  }

  /// <summary>
  /// The visibility enum is cast to int. The matching getter, FANodeGetVisibility, returns a raw
  /// int instead.
  /// </summary>
  public static int FANodeImposeVisibility(SWIGTYPE_p_FANodeHandle_ nodeHandle, GenApiCVisibility imposedVisibility) {
    int ret = LanveVanPINVOKE.FANodeImposeVisibility(SWIGTYPE_p_FANodeHandle_.getCPtr(nodeHandle), (int)imposedVisibility);
    return ret;
  }

  /// <summary>
  /// Node type arrives as a raw int through out, alongside the status int.
  /// </summary>
  public static int FANodeGetType(SWIGTYPE_p_FANodeHandle_ handle, out int nodeType) {
    int ret = LanveVanPINVOKE.FANodeGetType(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), out nodeType);
    return ret;
  }

  /// <summary>
  /// Writes the implemented flag to result and returns the status int; the two are independent
  /// outputs as far as this wrapper is concerned.
  /// </summary>
  public static int FANodeIsImplemented(SWIGTYPE_p_FANodeHandle_ handle, out bool result) {
    int ret = LanveVanPINVOKE.FANodeIsImplemented(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), out result);
    return ret;
  }

  /// <summary>
  /// Readable flag through out, with the same pairing of status and result as FANodeIsImplemented.
  /// </summary>
  public static int FANodeIsReadable(SWIGTYPE_p_FANodeHandle_ handle, out bool result) {
    int ret = LanveVanPINVOKE.FANodeIsReadable(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), out result);
    return ret;
  }

  /// <summary>
  /// Writable flag through out; checking it before FAIntegerSetValue and the other setters avoids
  /// relying on their status for that case.
  /// </summary>
  public static int FANodeIsWritable(SWIGTYPE_p_FANodeHandle_ handle, out bool result) {
    int ret = LanveVanPINVOKE.FANodeIsWritable(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), out result);
    return ret;
  }

  /// <summary>
  /// Available flag through out, with the same status pattern as the other FANodeIs* functions.
  /// </summary>
  public static int FANodeIsAvailable(SWIGTYPE_p_FANodeHandle_ handle, out bool result) {
    int ret = LanveVanPINVOKE.FANodeIsAvailable(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), out result);
    return ret;
  }

  /// <summary>
  /// Buffer form of the value-as-text getter, paired with the string-returning
  /// GenApi_FANodeToString.
  /// </summary>
  public static int FANodeToString(SWIGTYPE_p_FANodeHandle_ handle, string buf, SWIGTYPE_p_unsigned___int64 bufLen) {
    int ret = LanveVanPINVOKE.FANodeToString(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), buf, SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Buffer form with verify forwarded, paired with GenApi_FANodeToStringEx.
  /// </summary>
  public static int FANodeToStringEx(SWIGTYPE_p_FANodeHandle_ handle, bool verify, string buf, SWIGTYPE_p_unsigned___int64 bufLen) {
    int ret = LanveVanPINVOKE.FANodeToStringEx(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), verify, buf, SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Sets the node from text with verify forwarded; str is passed to native code as it is.
  /// </summary>
  public static int FANodeFromStringEx(SWIGTYPE_p_FANodeHandle_ handle, bool verify, string str) {
    int ret = LanveVanPINVOKE.FANodeFromStringEx(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), verify, str);
    return ret;
  }

  /// <summary>
  /// Sets the node from text without the verify argument; it reports only through the status int.
  /// </summary>
  public static int FANodeFromString(SWIGTYPE_p_FANodeHandle_ handle, string str) {
    int ret = LanveVanPINVOKE.FANodeFromString(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), str);
    return ret;
  }

  /// <summary>
  /// Writes a 64-bit integer to the node handle; range checking, if any, happens in native code and
  /// shows up in the status int.
  /// </summary>
  public static int FAIntegerSetValue(SWIGTYPE_p_FANodeHandle_ handle, long value) {
    int ret = LanveVanPINVOKE.FAIntegerSetValue(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), value);
    return ret;
  }

  /// <summary>
  /// Same as FAIntegerSetValue but with verify forwarded.
  /// </summary>
  public static int FAIntegerSetValueEx(SWIGTYPE_p_FANodeHandle_ handle, bool verify, long value) {
    int ret = LanveVanPINVOKE.FAIntegerSetValueEx(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), verify, value);
    return ret;
  }

  /// <summary>
  /// The value is written through a long-long pointer wrapper, not an out long, so the caller needs
  /// such a wrapper ready before the call.
  /// </summary>
  public static int FAIntegerGetValue(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_long_long value) {
    int ret = LanveVanPINVOKE.FAIntegerGetValue(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_long_long.getCPtr(value));
    return ret;
  }

  /// <summary>
  /// Getter with verify forwarded, using the same pointer-wrapper output as FAIntegerGetValue.
  /// </summary>
  public static int FAIntegerGetValueEx(SWIGTYPE_p_FANodeHandle_ handle, bool verify, SWIGTYPE_p_long_long value) {
    int ret = LanveVanPINVOKE.FAIntegerGetValueEx(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), verify, SWIGTYPE_p_long_long.getCPtr(value));
    return ret;
  }

  /// <summary>
  /// Minimum written through the pointer wrapper; use with FAIntegerGetMax and FAIntegerGetInc to
  /// build valid values.
  /// </summary>
  public static int FAIntegerGetMin(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_long_long value) {
    int ret = LanveVanPINVOKE.FAIntegerGetMin(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_long_long.getCPtr(value));
    return ret;
  }

  /// <summary>
  /// Maximum written through the pointer wrapper.
  /// </summary>
  public static int FAIntegerGetMax(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_long_long value) {
    int ret = LanveVanPINVOKE.FAIntegerGetMax(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_long_long.getCPtr(value));
    return ret;
  }

  /// <summary>
  /// Increment written through the pointer wrapper; the snapping example at getIntegerMax applies
  /// to these handle-level values too.
  /// </summary>
  public static int FAIntegerGetInc(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_long_long value) {
    int ret = LanveVanPINVOKE.FAIntegerGetInc(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_long_long.getCPtr(value));
    return ret;
  }

  /// <summary>
  /// Writes the representation through an opaque pointer wrapper.
  /// </summary>
  public static int FAIntegerGetRepresentation(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p__genapiCRepresentation representation) {
    int ret = LanveVanPINVOKE.FAIntegerGetRepresentation(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p__genapiCRepresentation.getCPtr(representation));
    return ret;
  }

  /// <summary>
  /// Buffer form of the integer unit getter.
  /// </summary>
  public static int FAIntegerGetUnit(SWIGTYPE_p_FANodeHandle_ handle, string buf, SWIGTYPE_p_unsigned___int64 bufLen) {
    int ret = LanveVanPINVOKE.FAIntegerGetUnit(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), buf, SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Writes a double to the node handle; only the status int comes back.
  /// </summary>
  public static int FAFloatSetValue(SWIGTYPE_p_FANodeHandle_ handle, double value) {
    int ret = LanveVanPINVOKE.FAFloatSetValue(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), value);
    return ret;
  }

  /// <summary>
  /// Float setter with verify forwarded.
  /// </summary>
  public static int FAFloatSetValueEx(SWIGTYPE_p_FANodeHandle_ handle, bool verify, double value) {
    int ret = LanveVanPINVOKE.FAFloatSetValueEx(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), verify, value);
    return ret;
  }

  /// <summary>
  /// Float value written through a double pointer wrapper rather than returned.
  /// </summary>
  public static int FAFloatGetValue(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_double value) {
    int ret = LanveVanPINVOKE.FAFloatGetValue(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_double.getCPtr(value));
    return ret;
  }

  /// <summary>
  /// Float getter with verify forwarded, using the same pointer-wrapper output.
  /// </summary>
  public static int FAFloatGetValueEx(SWIGTYPE_p_FANodeHandle_ handle, bool verify, SWIGTYPE_p_double value) {
    int ret = LanveVanPINVOKE.FAFloatGetValueEx(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), verify, SWIGTYPE_p_double.getCPtr(value));
    return ret;
  }

  /// <summary>
  /// Float minimum written through the double pointer wrapper; no increment getter exists at this
  /// level, unlike the integer set.
  /// </summary>
  public static int FAFloatGetMin(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_double value) {
    int ret = LanveVanPINVOKE.FAFloatGetMin(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_double.getCPtr(value));
    return ret;
  }

  /// <summary>
  /// Float maximum written through the double pointer wrapper.
  /// </summary>
  public static int FAFloatGetMax(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_double value) {
    int ret = LanveVanPINVOKE.FAFloatGetMax(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_double.getCPtr(value));
    return ret;
  }

  /// <summary>
  /// Float representation written through an opaque pointer wrapper.
  /// </summary>
  public static int FAFloatGetRepresentation(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p__genapiCRepresentation representation) {
    int ret = LanveVanPINVOKE.FAFloatGetRepresentation(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p__genapiCRepresentation.getCPtr(representation));
    return ret;
  }

  /// <summary>
  /// Buffer form of the float unit getter.
  /// </summary>
  public static int FAFloatGetUnit(SWIGTYPE_p_FANodeHandle_ handle, string buf, SWIGTYPE_p_unsigned___int64 bufLen) {
    int ret = LanveVanPINVOKE.FAFloatGetUnit(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), buf, SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Writes a boolean to the node handle and returns the status int.
  /// </summary>
  public static int FABooleanSetValue(SWIGTYPE_p_FANodeHandle_ handle, bool value) {
    int ret = LanveVanPINVOKE.FABooleanSetValue(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), value);
    return ret;
  }

  /// <summary>
  /// Boolean value through out, paired with the status int.
  /// </summary>
  public static int FABooleanGetValue(SWIGTYPE_p_FANodeHandle_ handle, out bool result) {
    int ret = LanveVanPINVOKE.FABooleanGetValue(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), out result);
    return ret;
  }

  /// <summary>
  /// Buffer form of the string value getter; GenApi_FAStringGetValue returns the text directly.
  /// </summary>
  public static int FAStringGetValue(SWIGTYPE_p_FANodeHandle_ handle, string buf, SWIGTYPE_p_unsigned___int64 bufLen) {
    int ret = LanveVanPINVOKE.FAStringGetValue(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), buf, SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Buffer form with verify forwarded.
  /// </summary>
  public static int FAStringGetValueEx(SWIGTYPE_p_FANodeHandle_ handle, bool verify, string buf, SWIGTYPE_p_unsigned___int64 bufLen) {
    int ret = LanveVanPINVOKE.FAStringGetValueEx(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), verify, buf, SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Writes str to the string node; see FAStringGetMaxLength for the length the node reports.
  /// </summary>
  public static int FAStringSetValue(SWIGTYPE_p_FANodeHandle_ handle, string str) {
    int ret = LanveVanPINVOKE.FAStringSetValue(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), str);
    return ret;
  }

  /// <summary>
  /// Same as FAStringSetValue, but the second argument is forwarded in the verify position of the
  /// native call.
  /// </summary>
  public static int FAStringSetValueEx(SWIGTYPE_p_FANodeHandle_ handle, bool verity, string str) {
    int ret = LanveVanPINVOKE.FAStringSetValueEx(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), verity, str);
    return ret;
  }

  /// <summary>
  /// Maximum string length written through a long-long pointer wrapper; a caller can check str
  /// against it before FAStringSetValue.
  /// </summary>
  public static int FAStringGetMaxLength(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_long_long value) {
    int ret = LanveVanPINVOKE.FAStringGetMaxLength(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_long_long.getCPtr(value));
    return ret;
  }

  /// <summary>
  /// Starts the command on the node handle and returns at once with a status int. Completion is
  /// queried separately through FACommandIsDone.
  /// </summary>
  public static int FACommandExecute(SWIGTYPE_p_FANodeHandle_ handle) {
    int ret = LanveVanPINVOKE.FACommandExecute(SWIGTYPE_p_FANodeHandle_.getCPtr(handle));
    return ret;
  }

  /// <summary>
  /// Completion flag through out. A caller can poll it after FACommandExecute, checking the status
  /// int on each call.
  /// </summary>
  public static int FACommandIsDone(SWIGTYPE_p_FANodeHandle_ handle, out bool result) {
    int ret = LanveVanPINVOKE.FACommandIsDone(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), out result);
    return ret;
  }

  /// <summary>
  /// Entry count written through an unsigned 64-bit pointer wrapper; it bounds the index for
  /// FAEnumerationGetEntryByIndex.
  /// </summary>
  public static int FAEnumerationGetNumEntries(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_unsigned___int64 value) {
    int ret = LanveVanPINVOKE.FAEnumerationGetNumEntries(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_unsigned___int64.getCPtr(value));
    return ret;
  }

  /// <summary>
  /// Entry at index written through the pointer-to-pointer wrapper; index is a uint here, unlike
  /// the long taken by FAEnumerationSetValueByIndex.
  /// </summary>
  public static int FAEnumerationGetEntryByIndex(SWIGTYPE_p_FANodeHandle_ handle, uint index, SWIGTYPE_p_p_FANodeHandle_ entry) {
    int ret = LanveVanPINVOKE.FAEnumerationGetEntryByIndex(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), index, SWIGTYPE_p_p_FANodeHandle_.getCPtr(entry));
    return ret;
  }

  /// <summary>
  /// Selects an entry by position, passing index as a long.
  /// </summary>
  public static int FAEnumerationSetValueByIndex(SWIGTYPE_p_FANodeHandle_ handle, long index) {
    int ret = LanveVanPINVOKE.FAEnumerationSetValueByIndex(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), index);
    return ret;
  }

  /// <summary>
  /// Entry found by name, written through the pointer-to-pointer wrapper, with the outcome in the
  /// status int.
  /// </summary>
  public static int FAEnumerationGetEntryByName(SWIGTYPE_p_FANodeHandle_ handle, string name, SWIGTYPE_p_p_FANodeHandle_ entry) {
    int ret = LanveVanPINVOKE.FAEnumerationGetEntryByName(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), name, SWIGTYPE_p_p_FANodeHandle_.getCPtr(entry));
    return ret;
  }

  /// <summary>
  /// Currently selected entry written through the pointer-to-pointer wrapper.
  /// </summary>
  public static int FAEnumerationGetCurrentEntry(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_p_FANodeHandle_ entry) {
    int ret = LanveVanPINVOKE.FAEnumerationGetCurrentEntry(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_p_FANodeHandle_.getCPtr(entry));
    return ret;
  }

  /// <summary>
  /// Integer value of an entry handle, written through a long-long pointer wrapper.
  /// </summary>
  public static int FAEnumEntryGetValue(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_long_long value) {
    int ret = LanveVanPINVOKE.FAEnumEntryGetValue(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_long_long.getCPtr(value));
    return ret;
  }

  /// <summary>
  /// Buffer form of the entry symbolic-text getter.
  /// </summary>
  public static int FAEnumEntryGetSymbolic(SWIGTYPE_p_FANodeHandle_ handle, string buf, SWIGTYPE_p_unsigned___int64 bufLen) {
    int ret = LanveVanPINVOKE.FAEnumEntryGetSymbolic(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), buf, SWIGTYPE_p_unsigned___int64.getCPtr(bufLen));
    return ret;
  }

  /// <summary>
  /// Feature count of a category, written through an unsigned 64-bit pointer wrapper.
  /// </summary>
  public static int FACategoryGetNumFeatures(SWIGTYPE_p_FANodeHandle_ handle, SWIGTYPE_p_unsigned___int64 value) {
    int ret = LanveVanPINVOKE.FACategoryGetNumFeatures(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), SWIGTYPE_p_unsigned___int64.getCPtr(value));
    return ret;
  }

  /// <summary>
  /// Feature at index written through the pointer-to-pointer wrapper; stay below the count from
  /// FACategoryGetNumFeatures.
  /// </summary>
  public static int FACategoryGetFeatureByIndex(SWIGTYPE_p_FANodeHandle_ handle, uint index, SWIGTYPE_p_p_FANodeHandle_ entry) {
    int ret = LanveVanPINVOKE.FACategoryGetFeatureByIndex(SWIGTYPE_p_FANodeHandle_.getCPtr(handle), index, SWIGTYPE_p_p_FANodeHandle_.getCPtr(entry));
    return ret;
  }

  /// <summary>
  /// Buffer form of the last-error text; GenApi_FAGenApiCGetLastErrorMessage returns it as a
  /// string.
  /// </summary>
  public static int FAGenApiCGetLastErrorMessage(string pBuf, SWIGTYPE_p_unsigned___int64 pBufLen) {
    int ret = LanveVanPINVOKE.FAGenApiCGetLastErrorMessage(pBuf, SWIGTYPE_p_unsigned___int64.getCPtr(pBufLen));
    return ret;
  }

  /// <summary>
  /// These format codes are static readonly fields read from native code when the type initializes,
  /// not compile-time constants. They cannot be used as switch case labels or attribute arguments.
  /// A native load failure at that time surfaces as a TypeInitializationException on first use of
  /// LanveVan.
  /// </summary>
  public readonly static int PFNC_Mono1p = LanveVanPINVOKE.PFNC_Mono1p_get();
  /// <summary>
  /// Initializers run in textual order, one native call per field. With no static constructor in
  /// this class, the runtime may run them at any point before the first static field is read, so
  /// code that only calls the methods above may never trigger these reads. The fields are int,
  /// while the methods take PfncFormat, so a cast is needed to pass one across.
  /// </summary>
  public readonly static int PFNC_Mono2p = LanveVanPINVOKE.PFNC_Mono2p_get();
  public readonly static int PFNC_Mono4p = LanveVanPINVOKE.PFNC_Mono4p_get();
  public readonly static int PFNC_Mono8 = LanveVanPINVOKE.PFNC_Mono8_get();
  public readonly static int PFNC_Mono8s = LanveVanPINVOKE.PFNC_Mono8s_get();
  public readonly static int PFNC_Mono10 = LanveVanPINVOKE.PFNC_Mono10_get();
  public readonly static int PFNC_Mono10p = LanveVanPINVOKE.PFNC_Mono10p_get();
  public readonly static int PFNC_Mono12 = LanveVanPINVOKE.PFNC_Mono12_get();
  public readonly static int PFNC_Mono12p = LanveVanPINVOKE.PFNC_Mono12p_get();
  public readonly static int PFNC_Mono14 = LanveVanPINVOKE.PFNC_Mono14_get();
  public readonly static int PFNC_Mono14p = LanveVanPINVOKE.PFNC_Mono14p_get();
  public readonly static int PFNC_Mono16 = LanveVanPINVOKE.PFNC_Mono16_get();
  public readonly static int PFNC_Mono32 = LanveVanPINVOKE.PFNC_Mono32_get();
  /// <summary>
  /// Bayer format codes, read from native code in the same way as the mono group above.
  /// </summary>
  public readonly static int PFNC_BayerBG4p = LanveVanPINVOKE.PFNC_BayerBG4p_get();
  public readonly static int PFNC_BayerBG8 = LanveVanPINVOKE.PFNC_BayerBG8_get();
  public readonly static int PFNC_BayerBG10 = LanveVanPINVOKE.PFNC_BayerBG10_get();
  public readonly static int PFNC_BayerBG10p = LanveVanPINVOKE.PFNC_BayerBG10p_get();
  public readonly static int PFNC_BayerBG12 = LanveVanPINVOKE.PFNC_BayerBG12_get();
  public readonly static int PFNC_BayerBG12p = LanveVanPINVOKE.PFNC_BayerBG12p_get();
  public readonly static int PFNC_BayerBG14 = LanveVanPINVOKE.PFNC_BayerBG14_get();
  public readonly static int PFNC_BayerBG14p = LanveVanPINVOKE.PFNC_BayerBG14p_get();
  public readonly static int PFNC_BayerBG16 = LanveVanPINVOKE.PFNC_BayerBG16_get();
  public readonly static int PFNC_BayerGB4p = LanveVanPINVOKE.PFNC_BayerGB4p_get();
  public readonly static int PFNC_BayerGB8 = LanveVanPINVOKE.PFNC_BayerGB8_get();
  public readonly static int PFNC_BayerGB10 = LanveVanPINVOKE.PFNC_BayerGB10_get();
  public readonly static int PFNC_BayerGB10p = LanveVanPINVOKE.PFNC_BayerGB10p_get();
  public readonly static int PFNC_BayerGB12 = LanveVanPINVOKE.PFNC_BayerGB12_get();
  public readonly static int PFNC_BayerGB12p = LanveVanPINVOKE.PFNC_BayerGB12p_get();
  public readonly static int PFNC_BayerGB14 = LanveVanPINVOKE.PFNC_BayerGB14_get();
  public readonly static int PFNC_BayerGB14p = LanveVanPINVOKE.PFNC_BayerGB14p_get();
  public readonly static int PFNC_BayerGB16 = LanveVanPINVOKE.PFNC_BayerGB16_get();
  public readonly static int PFNC_BayerGR4p = LanveVanPINVOKE.PFNC_BayerGR4p_get();
  public readonly static int PFNC_BayerGR8 = LanveVanPINVOKE.PFNC_BayerGR8_get();
  public readonly static int PFNC_BayerGR10 = LanveVanPINVOKE.PFNC_BayerGR10_get();
  public readonly static int PFNC_BayerGR10p = LanveVanPINVOKE.PFNC_BayerGR10p_get();
  public readonly static int PFNC_BayerGR12 = LanveVanPINVOKE.PFNC_BayerGR12_get();
  public readonly static int PFNC_BayerGR12p = LanveVanPINVOKE.PFNC_BayerGR12p_get();
  public readonly static int PFNC_BayerGR14 = LanveVanPINVOKE.PFNC_BayerGR14_get();
  public readonly static int PFNC_BayerGR14p = LanveVanPINVOKE.PFNC_BayerGR14p_get();
  public readonly static int PFNC_BayerGR16 = LanveVanPINVOKE.PFNC_BayerGR16_get();
  public readonly static int PFNC_BayerRG4p = LanveVanPINVOKE.PFNC_BayerRG4p_get();
  public readonly static int PFNC_BayerRG8 = LanveVanPINVOKE.PFNC_BayerRG8_get();
  public readonly static int PFNC_BayerRG10 = LanveVanPINVOKE.PFNC_BayerRG10_get();
  public readonly static int PFNC_BayerRG10p = LanveVanPINVOKE.PFNC_BayerRG10p_get();
  public readonly static int PFNC_BayerRG12 = LanveVanPINVOKE.PFNC_BayerRG12_get();
  public readonly static int PFNC_BayerRG12p = LanveVanPINVOKE.PFNC_BayerRG12p_get();
  public readonly static int PFNC_BayerRG14 = LanveVanPINVOKE.PFNC_BayerRG14_get();
  public readonly static int PFNC_BayerRG14p = LanveVanPINVOKE.PFNC_BayerRG14p_get();
  public readonly static int PFNC_BayerRG16 = LanveVanPINVOKE.PFNC_BayerRG16_get();
  /// <summary>
  /// RGB and BGR format codes, each fetched by its own native getter.
  /// </summary>
  public readonly static int PFNC_RGBa8 = LanveVanPINVOKE.PFNC_RGBa8_get();
  public readonly static int PFNC_RGBa10 = LanveVanPINVOKE.PFNC_RGBa10_get();
  public readonly static int PFNC_RGBa10p = LanveVanPINVOKE.PFNC_RGBa10p_get();
  public readonly static int PFNC_RGBa12 = LanveVanPINVOKE.PFNC_RGBa12_get();
  public readonly static int PFNC_RGBa12p = LanveVanPINVOKE.PFNC_RGBa12p_get();
  public readonly static int PFNC_RGBa14 = LanveVanPINVOKE.PFNC_RGBa14_get();
  public readonly static int PFNC_RGBa16 = LanveVanPINVOKE.PFNC_RGBa16_get();
  public readonly static int PFNC_RGB8 = LanveVanPINVOKE.PFNC_RGB8_get();
  public readonly static int PFNC_RGB8_Planar = LanveVanPINVOKE.PFNC_RGB8_Planar_get();
  public readonly static int PFNC_RGB10 = LanveVanPINVOKE.PFNC_RGB10_get();
  public readonly static int PFNC_RGB10_Planar = LanveVanPINVOKE.PFNC_RGB10_Planar_get();
  public readonly static int PFNC_RGB10p = LanveVanPINVOKE.PFNC_RGB10p_get();
  public readonly static int PFNC_RGB10p32 = LanveVanPINVOKE.PFNC_RGB10p32_get();
  public readonly static int PFNC_RGB12 = LanveVanPINVOKE.PFNC_RGB12_get();
  public readonly static int PFNC_RGB12_Planar = LanveVanPINVOKE.PFNC_RGB12_Planar_get();
  public readonly static int PFNC_RGB12p = LanveVanPINVOKE.PFNC_RGB12p_get();
  public readonly static int PFNC_RGB14 = LanveVanPINVOKE.PFNC_RGB14_get();
  public readonly static int PFNC_RGB16 = LanveVanPINVOKE.PFNC_RGB16_get();
  public readonly static int PFNC_RGB16_Planar = LanveVanPINVOKE.PFNC_RGB16_Planar_get();
  public readonly static int PFNC_RGB565p = LanveVanPINVOKE.PFNC_RGB565p_get();
  public readonly static int PFNC_BGRa8 = LanveVanPINVOKE.PFNC_BGRa8_get();
  public readonly static int PFNC_BGRa10 = LanveVanPINVOKE.PFNC_BGRa10_get();
  public readonly static int PFNC_BGRa10p = LanveVanPINVOKE.PFNC_BGRa10p_get();
  public readonly static int PFNC_BGRa12 = LanveVanPINVOKE.PFNC_BGRa12_get();
  public readonly static int PFNC_BGRa12p = LanveVanPINVOKE.PFNC_BGRa12p_get();
  public readonly static int PFNC_BGRa14 = LanveVanPINVOKE.PFNC_BGRa14_get();
  public readonly static int PFNC_BGRa16 = LanveVanPINVOKE.PFNC_BGRa16_get();
  public readonly static int PFNC_BGR8 = LanveVanPINVOKE.PFNC_BGR8_get();
  public readonly static int PFNC_BGR10 = LanveVanPINVOKE.PFNC_BGR10_get();
  public readonly static int PFNC_BGR10p = LanveVanPINVOKE.PFNC_BGR10p_get();
  public readonly static int PFNC_BGR12 = LanveVanPINVOKE.PFNC_BGR12_get();
  public readonly static int PFNC_BGR12p = LanveVanPINVOKE.PFNC_BGR12p_get();
  public readonly static int PFNC_BGR14 = LanveVanPINVOKE.PFNC_BGR14_get();
  public readonly static int PFNC_BGR16 = LanveVanPINVOKE.PFNC_BGR16_get();
  public readonly static int PFNC_BGR565p = LanveVanPINVOKE.PFNC_BGR565p_get();
  public readonly static int PFNC_R8 = LanveVanPINVOKE.PFNC_R8_get();
  public readonly static int PFNC_R10 = LanveVanPINVOKE.PFNC_R10_get();
  public readonly static int PFNC_R10_Deprecated = LanveVanPINVOKE.PFNC_R10_Deprecated_get();
  public readonly static int PFNC_R12 = LanveVanPINVOKE.PFNC_R12_get();
  public readonly static int PFNC_R12_Deprecated = LanveVanPINVOKE.PFNC_R12_Deprecated_get();
  public readonly static int PFNC_R16 = LanveVanPINVOKE.PFNC_R16_get();
  public readonly static int PFNC_G8 = LanveVanPINVOKE.PFNC_G8_get();
  public readonly static int PFNC_G10 = LanveVanPINVOKE.PFNC_G10_get();
  public readonly static int PFNC_G10_Deprecated = LanveVanPINVOKE.PFNC_G10_Deprecated_get();
  public readonly static int PFNC_G12 = LanveVanPINVOKE.PFNC_G12_get();
  public readonly static int PFNC_G12_Deprecated = LanveVanPINVOKE.PFNC_G12_Deprecated_get();
  public readonly static int PFNC_G16 = LanveVanPINVOKE.PFNC_G16_get();
  public readonly static int PFNC_B8 = LanveVanPINVOKE.PFNC_B8_get();
  public readonly static int PFNC_B10 = LanveVanPINVOKE.PFNC_B10_get();
  public readonly static int PFNC_B10_Deprecated = LanveVanPINVOKE.PFNC_B10_Deprecated_get();
  public readonly static int PFNC_B12 = LanveVanPINVOKE.PFNC_B12_get();
  public readonly static int PFNC_B12_Deprecated = LanveVanPINVOKE.PFNC_B12_Deprecated_get();
  public readonly static int PFNC_B16 = LanveVanPINVOKE.PFNC_B16_get();
  /// <summary>
  /// 3D coordinate format codes, read natively like the rest.
  /// </summary>
  public readonly static int PFNC_Coord3D_ABC8 = LanveVanPINVOKE.PFNC_Coord3D_ABC8_get();
  public readonly static int PFNC_Coord3D_ABC8_Planar = LanveVanPINVOKE.PFNC_Coord3D_ABC8_Planar_get();
  public readonly static int PFNC_Coord3D_ABC10p = LanveVanPINVOKE.PFNC_Coord3D_ABC10p_get();
  public readonly static int PFNC_Coord3D_ABC10p_Planar = LanveVanPINVOKE.PFNC_Coord3D_ABC10p_Planar_get();
  public readonly static int PFNC_Coord3D_ABC12p = LanveVanPINVOKE.PFNC_Coord3D_ABC12p_get();
  public readonly static int PFNC_Coord3D_ABC12p_Planar = LanveVanPINVOKE.PFNC_Coord3D_ABC12p_Planar_get();
  public readonly static int PFNC_Coord3D_ABC16 = LanveVanPINVOKE.PFNC_Coord3D_ABC16_get();
  public readonly static int PFNC_Coord3D_ABC16_Planar = LanveVanPINVOKE.PFNC_Coord3D_ABC16_Planar_get();
  public readonly static int PFNC_Coord3D_ABC32f = LanveVanPINVOKE.PFNC_Coord3D_ABC32f_get();
  public readonly static int PFNC_Coord3D_ABC32f_Planar = LanveVanPINVOKE.PFNC_Coord3D_ABC32f_Planar_get();
  public readonly static int PFNC_Coord3D_ABC64f = LanveVanPINVOKE.PFNC_Coord3D_ABC64f_get();
  public readonly static int PFNC_Coord3D_ABC64f_Planar = LanveVanPINVOKE.PFNC_Coord3D_ABC64f_Planar_get();
  public readonly static int PFNC_Coord3D_AC8 = LanveVanPINVOKE.PFNC_Coord3D_AC8_get();
  public readonly static int PFNC_Coord3D_AC8_Planar = LanveVanPINVOKE.PFNC_Coord3D_AC8_Planar_get();
  public readonly static int PFNC_Coord3D_AC10p = LanveVanPINVOKE.PFNC_Coord3D_AC10p_get();
  public readonly static int PFNC_Coord3D_AC10p_Planar = LanveVanPINVOKE.PFNC_Coord3D_AC10p_Planar_get();
  public readonly static int PFNC_Coord3D_AC12p = LanveVanPINVOKE.PFNC_Coord3D_AC12p_get();
  public readonly static int PFNC_Coord3D_AC12p_Planar = LanveVanPINVOKE.PFNC_Coord3D_AC12p_Planar_get();
  public readonly static int PFNC_Coord3D_AC16 = LanveVanPINVOKE.PFNC_Coord3D_AC16_get();
  public readonly static int PFNC_Coord3D_AC16_Planar = LanveVanPINVOKE.PFNC_Coord3D_AC16_Planar_get();
  public readonly static int PFNC_Coord3D_AC32f = LanveVanPINVOKE.PFNC_Coord3D_AC32f_get();
  public readonly static int PFNC_Coord3D_AC32f_Planar = LanveVanPINVOKE.PFNC_Coord3D_AC32f_Planar_get();
  public readonly static int PFNC_Coord3D_AC64f = LanveVanPINVOKE.PFNC_Coord3D_AC64f_get();
  public readonly static int PFNC_Coord3D_AC64f_Planar = LanveVanPINVOKE.PFNC_Coord3D_AC64f_Planar_get();
  public readonly static int PFNC_Coord3D_A8 = LanveVanPINVOKE.PFNC_Coord3D_A8_get();
  public readonly static int PFNC_Coord3D_A10p = LanveVanPINVOKE.PFNC_Coord3D_A10p_get();
  public readonly static int PFNC_Coord3D_A12p = LanveVanPINVOKE.PFNC_Coord3D_A12p_get();
  public readonly static int PFNC_Coord3D_A16 = LanveVanPINVOKE.PFNC_Coord3D_A16_get();
  public readonly static int PFNC_Coord3D_A32f = LanveVanPINVOKE.PFNC_Coord3D_A32f_get();
  public readonly static int PFNC_Coord3D_A64f = LanveVanPINVOKE.PFNC_Coord3D_A64f_get();
  public readonly static int PFNC_Coord3D_B8 = LanveVanPINVOKE.PFNC_Coord3D_B8_get();
  public readonly static int PFNC_Coord3D_B10p = LanveVanPINVOKE.PFNC_Coord3D_B10p_get();
  public readonly static int PFNC_Coord3D_B12p = LanveVanPINVOKE.PFNC_Coord3D_B12p_get();
  public readonly static int PFNC_Coord3D_B16 = LanveVanPINVOKE.PFNC_Coord3D_B16_get();
  public readonly static int PFNC_Coord3D_B32f = LanveVanPINVOKE.PFNC_Coord3D_B32f_get();
  public readonly static int PFNC_Coord3D_B64f = LanveVanPINVOKE.PFNC_Coord3D_B64f_get();
  public readonly static int PFNC_Coord3D_C8 = LanveVanPINVOKE.PFNC_Coord3D_C8_get();
  public readonly static int PFNC_Coord3D_C10p = LanveVanPINVOKE.PFNC_Coord3D_C10p_get();
  public readonly static int PFNC_Coord3D_C12p = LanveVanPINVOKE.PFNC_Coord3D_C12p_get();
  public readonly static int PFNC_Coord3D_C16 = LanveVanPINVOKE.PFNC_Coord3D_C16_get();
  public readonly static int PFNC_Coord3D_C32f = LanveVanPINVOKE.PFNC_Coord3D_C32f_get();
  public readonly static int PFNC_Coord3D_C64f = LanveVanPINVOKE.PFNC_Coord3D_C64f_get();
  /// <summary>
  /// Confidence, bi-color and data format codes, following the same pattern.
  /// </summary>
  public readonly static int PFNC_Confidence1 = LanveVanPINVOKE.PFNC_Confidence1_get();
  public readonly static int PFNC_Confidence1p = LanveVanPINVOKE.PFNC_Confidence1p_get();
  public readonly static int PFNC_Confidence8 = LanveVanPINVOKE.PFNC_Confidence8_get();
  public readonly static int PFNC_Confidence16 = LanveVanPINVOKE.PFNC_Confidence16_get();
  public readonly static int PFNC_Confidence32f = LanveVanPINVOKE.PFNC_Confidence32f_get();
  public readonly static int PFNC_BiColorBGRG8 = LanveVanPINVOKE.PFNC_BiColorBGRG8_get();
  public readonly static int PFNC_BiColorBGRG10 = LanveVanPINVOKE.PFNC_BiColorBGRG10_get();
  public readonly static int PFNC_BiColorBGRG10p = LanveVanPINVOKE.PFNC_BiColorBGRG10p_get();
  public readonly static int PFNC_BiColorBGRG12 = LanveVanPINVOKE.PFNC_BiColorBGRG12_get();
  public readonly static int PFNC_BiColorBGRG12p = LanveVanPINVOKE.PFNC_BiColorBGRG12p_get();
  public readonly static int PFNC_BiColorRGBG8 = LanveVanPINVOKE.PFNC_BiColorRGBG8_get();
  public readonly static int PFNC_BiColorRGBG10 = LanveVanPINVOKE.PFNC_BiColorRGBG10_get();
  public readonly static int PFNC_BiColorRGBG10p = LanveVanPINVOKE.PFNC_BiColorRGBG10p_get();
  public readonly static int PFNC_BiColorRGBG12 = LanveVanPINVOKE.PFNC_BiColorRGBG12_get();
  public readonly static int PFNC_BiColorRGBG12p = LanveVanPINVOKE.PFNC_BiColorRGBG12p_get();
  public readonly static int PFNC_Data8 = LanveVanPINVOKE.PFNC_Data8_get();
  public readonly static int PFNC_Data8s = LanveVanPINVOKE.PFNC_Data8s_get();
  public readonly static int PFNC_Data16 = LanveVanPINVOKE.PFNC_Data16_get();
  public readonly static int PFNC_Data16s = LanveVanPINVOKE.PFNC_Data16s_get();
  public readonly static int PFNC_Data32 = LanveVanPINVOKE.PFNC_Data32_get();
  public readonly static int PFNC_Data32f = LanveVanPINVOKE.PFNC_Data32f_get();
  public readonly static int PFNC_Data32s = LanveVanPINVOKE.PFNC_Data32s_get();
  public readonly static int PFNC_Data64 = LanveVanPINVOKE.PFNC_Data64_get();
  public readonly static int PFNC_Data64f = LanveVanPINVOKE.PFNC_Data64f_get();
  public readonly static int PFNC_Data64s = LanveVanPINVOKE.PFNC_Data64s_get();
  /// <summary>
  /// Further format codes, each held as a plain int read at type initialization.
  /// </summary>
  public readonly static int PFNC_SCF1WBWG8 = LanveVanPINVOKE.PFNC_SCF1WBWG8_get();
  public readonly static int PFNC_SCF1WBWG10 = LanveVanPINVOKE.PFNC_SCF1WBWG10_get();
  public readonly static int PFNC_SCF1WBWG10p = LanveVanPINVOKE.PFNC_SCF1WBWG10p_get();
  public readonly static int PFNC_SCF1WBWG12 = LanveVanPINVOKE.PFNC_SCF1WBWG12_get();
  public readonly static int PFNC_SCF1WBWG12p = LanveVanPINVOKE.PFNC_SCF1WBWG12p_get();
  public readonly static int PFNC_SCF1WBWG14 = LanveVanPINVOKE.PFNC_SCF1WBWG14_get();
  public readonly static int PFNC_SCF1WBWG16 = LanveVanPINVOKE.PFNC_SCF1WBWG16_get();
  public readonly static int PFNC_SCF1WGWB8 = LanveVanPINVOKE.PFNC_SCF1WGWB8_get();
  public readonly static int PFNC_SCF1WGWB10 = LanveVanPINVOKE.PFNC_SCF1WGWB10_get();
  public readonly static int PFNC_SCF1WGWB10p = LanveVanPINVOKE.PFNC_SCF1WGWB10p_get();
  public readonly static int PFNC_SCF1WGWB12 = LanveVanPINVOKE.PFNC_SCF1WGWB12_get();
  public readonly static int PFNC_SCF1WGWB12p = LanveVanPINVOKE.PFNC_SCF1WGWB12p_get();
  public readonly static int PFNC_SCF1WGWB14 = LanveVanPINVOKE.PFNC_SCF1WGWB14_get();
  public readonly static int PFNC_SCF1WGWB16 = LanveVanPINVOKE.PFNC_SCF1WGWB16_get();
  public readonly static int PFNC_SCF1WGWR8 = LanveVanPINVOKE.PFNC_SCF1WGWR8_get();
  public readonly static int PFNC_SCF1WGWR10 = LanveVanPINVOKE.PFNC_SCF1WGWR10_get();
  public readonly static int PFNC_SCF1WGWR10p = LanveVanPINVOKE.PFNC_SCF1WGWR10p_get();
  public readonly static int PFNC_SCF1WGWR12 = LanveVanPINVOKE.PFNC_SCF1WGWR12_get();
  public readonly static int PFNC_SCF1WGWR12p = LanveVanPINVOKE.PFNC_SCF1WGWR12p_get();
  public readonly static int PFNC_SCF1WGWR14 = LanveVanPINVOKE.PFNC_SCF1WGWR14_get();
  public readonly static int PFNC_SCF1WGWR16 = LanveVanPINVOKE.PFNC_SCF1WGWR16_get();
  public readonly static int PFNC_SCF1WRWG8 = LanveVanPINVOKE.PFNC_SCF1WRWG8_get();
  public readonly static int PFNC_SCF1WRWG10 = LanveVanPINVOKE.PFNC_SCF1WRWG10_get();
  public readonly static int PFNC_SCF1WRWG10p = LanveVanPINVOKE.PFNC_SCF1WRWG10p_get();
  public readonly static int PFNC_SCF1WRWG12 = LanveVanPINVOKE.PFNC_SCF1WRWG12_get();
  public readonly static int PFNC_SCF1WRWG12p = LanveVanPINVOKE.PFNC_SCF1WRWG12p_get();
  public readonly static int PFNC_SCF1WRWG14 = LanveVanPINVOKE.PFNC_SCF1WRWG14_get();
  public readonly static int PFNC_SCF1WRWG16 = LanveVanPINVOKE.PFNC_SCF1WRWG16_get();
  /// <summary>
  /// YCbCr and YUV format codes; these are ints, so isYUV and the other helpers need them cast to
  /// PfncFormat.
  /// </summary>
  public readonly static int PFNC_YCbCr8 = LanveVanPINVOKE.PFNC_YCbCr8_get();
  public readonly static int PFNC_YCbCr8_CbYCr = LanveVanPINVOKE.PFNC_YCbCr8_CbYCr_get();
  public readonly static int PFNC_YCbCr10_CbYCr = LanveVanPINVOKE.PFNC_YCbCr10_CbYCr_get();
  public readonly static int PFNC_YCbCr10p_CbYCr = LanveVanPINVOKE.PFNC_YCbCr10p_CbYCr_get();
  public readonly static int PFNC_YCbCr12_CbYCr = LanveVanPINVOKE.PFNC_YCbCr12_CbYCr_get();
  public readonly static int PFNC_YCbCr12p_CbYCr = LanveVanPINVOKE.PFNC_YCbCr12p_CbYCr_get();
  public readonly static int PFNC_YCbCr411_8 = LanveVanPINVOKE.PFNC_YCbCr411_8_get();
  public readonly static int PFNC_YCbCr411_8_CbYYCrYY = LanveVanPINVOKE.PFNC_YCbCr411_8_CbYYCrYY_get();
  public readonly static int PFNC_YCbCr420_8_YY_CbCr_Semiplanar = LanveVanPINVOKE.PFNC_YCbCr420_8_YY_CbCr_Semiplanar_get();
  public readonly static int PFNC_YCbCr420_8_YY_CrCb_Semiplanar = LanveVanPINVOKE.PFNC_YCbCr420_8_YY_CrCb_Semiplanar_get();
  public readonly static int PFNC_YCbCr422_8 = LanveVanPINVOKE.PFNC_YCbCr422_8_get();
  public readonly static int PFNC_YCbCr422_8_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr422_8_CbYCrY_get();
  public readonly static int PFNC_YCbCr422_8_YY_CbCr_Semiplanar = LanveVanPINVOKE.PFNC_YCbCr422_8_YY_CbCr_Semiplanar_get();
  public readonly static int PFNC_YCbCr422_8_YY_CrCb_Semiplanar = LanveVanPINVOKE.PFNC_YCbCr422_8_YY_CrCb_Semiplanar_get();
  public readonly static int PFNC_YCbCr422_10 = LanveVanPINVOKE.PFNC_YCbCr422_10_get();
  public readonly static int PFNC_YCbCr422_10_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr422_10_CbYCrY_get();
  public readonly static int PFNC_YCbCr422_10p = LanveVanPINVOKE.PFNC_YCbCr422_10p_get();
  public readonly static int PFNC_YCbCr422_10p_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr422_10p_CbYCrY_get();
  public readonly static int PFNC_YCbCr422_12 = LanveVanPINVOKE.PFNC_YCbCr422_12_get();
  public readonly static int PFNC_YCbCr422_12_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr422_12_CbYCrY_get();
  public readonly static int PFNC_YCbCr422_12p = LanveVanPINVOKE.PFNC_YCbCr422_12p_get();
  public readonly static int PFNC_YCbCr422_12p_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr422_12p_CbYCrY_get();
  public readonly static int PFNC_YCbCr601_8_CbYCr = LanveVanPINVOKE.PFNC_YCbCr601_8_CbYCr_get();
  public readonly static int PFNC_YCbCr601_10_CbYCr = LanveVanPINVOKE.PFNC_YCbCr601_10_CbYCr_get();
  public readonly static int PFNC_YCbCr601_10p_CbYCr = LanveVanPINVOKE.PFNC_YCbCr601_10p_CbYCr_get();
  public readonly static int PFNC_YCbCr601_12_CbYCr = LanveVanPINVOKE.PFNC_YCbCr601_12_CbYCr_get();
  public readonly static int PFNC_YCbCr601_12p_CbYCr = LanveVanPINVOKE.PFNC_YCbCr601_12p_CbYCr_get();
  public readonly static int PFNC_YCbCr601_411_8_CbYYCrYY = LanveVanPINVOKE.PFNC_YCbCr601_411_8_CbYYCrYY_get();
  public readonly static int PFNC_YCbCr601_422_8 = LanveVanPINVOKE.PFNC_YCbCr601_422_8_get();
  public readonly static int PFNC_YCbCr601_422_8_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr601_422_8_CbYCrY_get();
  public readonly static int PFNC_YCbCr601_422_10 = LanveVanPINVOKE.PFNC_YCbCr601_422_10_get();
  public readonly static int PFNC_YCbCr601_422_10_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr601_422_10_CbYCrY_get();
  public readonly static int PFNC_YCbCr601_422_10p = LanveVanPINVOKE.PFNC_YCbCr601_422_10p_get();
  public readonly static int PFNC_YCbCr601_422_10p_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr601_422_10p_CbYCrY_get();
  public readonly static int PFNC_YCbCr601_422_12 = LanveVanPINVOKE.PFNC_YCbCr601_422_12_get();
  public readonly static int PFNC_YCbCr601_422_12_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr601_422_12_CbYCrY_get();
  public readonly static int PFNC_YCbCr601_422_12p = LanveVanPINVOKE.PFNC_YCbCr601_422_12p_get();
  public readonly static int PFNC_YCbCr601_422_12p_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr601_422_12p_CbYCrY_get();
  public readonly static int PFNC_YCbCr709_8_CbYCr = LanveVanPINVOKE.PFNC_YCbCr709_8_CbYCr_get();
  public readonly static int PFNC_YCbCr709_10_CbYCr = LanveVanPINVOKE.PFNC_YCbCr709_10_CbYCr_get();
  public readonly static int PFNC_YCbCr709_10p_CbYCr = LanveVanPINVOKE.PFNC_YCbCr709_10p_CbYCr_get();
  public readonly static int PFNC_YCbCr709_12_CbYCr = LanveVanPINVOKE.PFNC_YCbCr709_12_CbYCr_get();
  public readonly static int PFNC_YCbCr709_12p_CbYCr = LanveVanPINVOKE.PFNC_YCbCr709_12p_CbYCr_get();
  public readonly static int PFNC_YCbCr709_411_8_CbYYCrYY = LanveVanPINVOKE.PFNC_YCbCr709_411_8_CbYYCrYY_get();
  public readonly static int PFNC_YCbCr709_422_8 = LanveVanPINVOKE.PFNC_YCbCr709_422_8_get();
  public readonly static int PFNC_YCbCr709_422_8_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr709_422_8_CbYCrY_get();
  public readonly static int PFNC_YCbCr709_422_10 = LanveVanPINVOKE.PFNC_YCbCr709_422_10_get();
  public readonly static int PFNC_YCbCr709_422_10_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr709_422_10_CbYCrY_get();
  public readonly static int PFNC_YCbCr709_422_10p = LanveVanPINVOKE.PFNC_YCbCr709_422_10p_get();
  public readonly static int PFNC_YCbCr709_422_10p_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr709_422_10p_CbYCrY_get();
  public readonly static int PFNC_YCbCr709_422_12 = LanveVanPINVOKE.PFNC_YCbCr709_422_12_get();
  public readonly static int PFNC_YCbCr709_422_12_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr709_422_12_CbYCrY_get();
  public readonly static int PFNC_YCbCr709_422_12p = LanveVanPINVOKE.PFNC_YCbCr709_422_12p_get();
  public readonly static int PFNC_YCbCr709_422_12p_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr709_422_12p_CbYCrY_get();
  public readonly static int PFNC_YCbCr2020_8_CbYCr = LanveVanPINVOKE.PFNC_YCbCr2020_8_CbYCr_get();
  public readonly static int PFNC_YCbCr2020_10_CbYCr = LanveVanPINVOKE.PFNC_YCbCr2020_10_CbYCr_get();
  public readonly static int PFNC_YCbCr2020_10p_CbYCr = LanveVanPINVOKE.PFNC_YCbCr2020_10p_CbYCr_get();
  public readonly static int PFNC_YCbCr2020_12_CbYCr = LanveVanPINVOKE.PFNC_YCbCr2020_12_CbYCr_get();
  public readonly static int PFNC_YCbCr2020_12p_CbYCr = LanveVanPINVOKE.PFNC_YCbCr2020_12p_CbYCr_get();
  public readonly static int PFNC_YCbCr2020_411_8_CbYYCrYY = LanveVanPINVOKE.PFNC_YCbCr2020_411_8_CbYYCrYY_get();
  public readonly static int PFNC_YCbCr2020_422_8 = LanveVanPINVOKE.PFNC_YCbCr2020_422_8_get();
  public readonly static int PFNC_YCbCr2020_422_8_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr2020_422_8_CbYCrY_get();
  public readonly static int PFNC_YCbCr2020_422_10 = LanveVanPINVOKE.PFNC_YCbCr2020_422_10_get();
  public readonly static int PFNC_YCbCr2020_422_10_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr2020_422_10_CbYCrY_get();
  public readonly static int PFNC_YCbCr2020_422_10p = LanveVanPINVOKE.PFNC_YCbCr2020_422_10p_get();
  public readonly static int PFNC_YCbCr2020_422_10p_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr2020_422_10p_CbYCrY_get();
  public readonly static int PFNC_YCbCr2020_422_12 = LanveVanPINVOKE.PFNC_YCbCr2020_422_12_get();
  public readonly static int PFNC_YCbCr2020_422_12_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr2020_422_12_CbYCrY_get();
  public readonly static int PFNC_YCbCr2020_422_12p = LanveVanPINVOKE.PFNC_YCbCr2020_422_12p_get();
  public readonly static int PFNC_YCbCr2020_422_12p_CbYCrY = LanveVanPINVOKE.PFNC_YCbCr2020_422_12p_CbYCrY_get();
  public readonly static int PFNC_YUV8_UYV = LanveVanPINVOKE.PFNC_YUV8_UYV_get();
  public readonly static int PFNC_YUV411_8_UYYVYY = LanveVanPINVOKE.PFNC_YUV411_8_UYYVYY_get();
  public readonly static int PFNC_YUV422_8 = LanveVanPINVOKE.PFNC_YUV422_8_get();
  public readonly static int PFNC_YUV422_8_UYVY = LanveVanPINVOKE.PFNC_YUV422_8_UYVY_get();
  /// <summary>
  /// A separate group of codes obtained from native code through their own getters; this class
  /// treats them as plain ints like the ones above.
  /// </summary>
  public readonly static int GVSP_Mono10Packed = LanveVanPINVOKE.GVSP_Mono10Packed_get();
  public readonly static int GVSP_Mono12Packed = LanveVanPINVOKE.GVSP_Mono12Packed_get();
  public readonly static int GVSP_BayerBG10Packed = LanveVanPINVOKE.GVSP_BayerBG10Packed_get();
  public readonly static int GVSP_BayerBG12Packed = LanveVanPINVOKE.GVSP_BayerBG12Packed_get();
  public readonly static int GVSP_BayerGB10Packed = LanveVanPINVOKE.GVSP_BayerGB10Packed_get();
  public readonly static int GVSP_BayerGB12Packed = LanveVanPINVOKE.GVSP_BayerGB12Packed_get();
  public readonly static int GVSP_BayerGR10Packed = LanveVanPINVOKE.GVSP_BayerGR10Packed_get();
  public readonly static int GVSP_BayerGR12Packed = LanveVanPINVOKE.GVSP_BayerGR12Packed_get();
  public readonly static int GVSP_BayerRG10Packed = LanveVanPINVOKE.GVSP_BayerRG10Packed_get();
  public readonly static int GVSP_BayerRG12Packed = LanveVanPINVOKE.GVSP_BayerRG12Packed_get();
  public readonly static int GVSP_RGB10V1Packed = LanveVanPINVOKE.GVSP_RGB10V1Packed_get();
  public readonly static int GVSP_RGB12V1Packed = LanveVanPINVOKE.GVSP_RGB12V1Packed_get();
  /// <summary>
  /// Masks, shift and helper values are read from native code like the format codes; this class
  /// does no bit arithmetic with them itself.
  /// </summary>
  public readonly static int PFNC_CUSTOM = LanveVanPINVOKE.PFNC_CUSTOM_get();
  public readonly static int PFNC_SINGLE_COMPONENT = LanveVanPINVOKE.PFNC_SINGLE_COMPONENT_get();
  public readonly static int PFNC_MULTIPLE_COMPONENT = LanveVanPINVOKE.PFNC_MULTIPLE_COMPONENT_get();
  public readonly static int PFNC_COMPONENT_MASK = LanveVanPINVOKE.PFNC_COMPONENT_MASK_get();
  public readonly static int PFNC_OCCUPY1BIT = LanveVanPINVOKE.PFNC_OCCUPY1BIT_get();
  public readonly static int PFNC_OCCUPY2BIT = LanveVanPINVOKE.PFNC_OCCUPY2BIT_get();
  public readonly static int PFNC_OCCUPY4BIT = LanveVanPINVOKE.PFNC_OCCUPY4BIT_get();
  public readonly static int PFNC_OCCUPY8BIT = LanveVanPINVOKE.PFNC_OCCUPY8BIT_get();
  public readonly static int PFNC_OCCUPY10BIT = LanveVanPINVOKE.PFNC_OCCUPY10BIT_get();
  public readonly static int PFNC_OCCUPY12BIT = LanveVanPINVOKE.PFNC_OCCUPY12BIT_get();
  public readonly static int PFNC_OCCUPY16BIT = LanveVanPINVOKE.PFNC_OCCUPY16BIT_get();
  public readonly static int PFNC_OCCUPY24BIT = LanveVanPINVOKE.PFNC_OCCUPY24BIT_get();
  public readonly static int PFNC_OCCUPY30BIT = LanveVanPINVOKE.PFNC_OCCUPY30BIT_get();
  public readonly static int PFNC_OCCUPY32BIT = LanveVanPINVOKE.PFNC_OCCUPY32BIT_get();
  public readonly static int PFNC_OCCUPY36BIT = LanveVanPINVOKE.PFNC_OCCUPY36BIT_get();
  public readonly static int PFNC_OCCUPY40BIT = LanveVanPINVOKE.PFNC_OCCUPY40BIT_get();
  public readonly static int PFNC_OCCUPY48BIT = LanveVanPINVOKE.PFNC_OCCUPY48BIT_get();
  public readonly static int PFNC_OCCUPY64BIT = LanveVanPINVOKE.PFNC_OCCUPY64BIT_get();
  public readonly static int PFNC_PIXEL_SIZE_MASK = LanveVanPINVOKE.PFNC_PIXEL_SIZE_MASK_get();
  public readonly static int PFNC_PIXEL_SIZE_SHIFT = LanveVanPINVOKE.PFNC_PIXEL_SIZE_SHIFT_get();
  public readonly static int PFNC_PIXEL_ID_MASK = LanveVanPINVOKE.PFNC_PIXEL_ID_MASK_get();
  public readonly static int PFNC_INCLUDE_HELPERS = LanveVanPINVOKE.PFNC_INCLUDE_HELPERS_get();

  /// <summary>
  /// Device-class strings are read once into static readonly fields. The references cannot be
  /// reassigned, and comparisons against them use ordinary .NET string equality.
  /// </summary>
  public readonly static string FAEmuDeviceClass = LanveVanPINVOKE.FAEmuDeviceClass_get();
  public readonly static string FAUsbDeviceClass = LanveVanPINVOKE.FAUsbDeviceClass_get();
  public readonly static string FAGigEDeviceClass = LanveVanPINVOKE.FAGigEDeviceClass_get();
  /// <summary>
  /// Error code values come only from native code and no literal appears in this class, so compare
  /// FA* status results with these fields rather than with numbers.
  /// </summary>
  public readonly static int GENAPI_C_ERROR_SUCCESS = LanveVanPINVOKE.GENAPI_C_ERROR_SUCCESS_get();
  public readonly static int GENAPI_C_ERROR_INVALID_ARG = LanveVanPINVOKE.GENAPI_C_ERROR_INVALID_ARG_get();
  public readonly static int GENAPI_C_ERROR_INVALID_HANDLE = LanveVanPINVOKE.GENAPI_C_ERROR_INVALID_HANDLE_get();
  public readonly static int GENAPI_C_ERROR_INVALID_BUFFER = LanveVanPINVOKE.GENAPI_C_ERROR_INVALID_BUFFER_get();
  public readonly static int GENAPI_C_ERROR_NODE_NOT_FOUND = LanveVanPINVOKE.GENAPI_C_ERROR_NODE_NOT_FOUND_get();
  public readonly static int GENAPI_C_ERROR_INVALID_ACCESS = LanveVanPINVOKE.GENAPI_C_ERROR_INVALID_ACCESS_get();
  public readonly static int GENAPI_C_ERROR_INVALID_INDEX = LanveVanPINVOKE.GENAPI_C_ERROR_INVALID_INDEX_get();
}

}
