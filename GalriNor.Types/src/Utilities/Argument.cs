/*
 * Guard helpers that each test one argument condition and throw the matching ArgumentException
 * type when it fails, passing the caller's parameter name and message through; they return
 * nothing, so callers use them as leading statements before real work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using JetBrains.Annotations;

namespace GalriNor.Types.Utilities;

[PublicAPI]
public static class Argument
{
	#region Public functions
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CheckAll<T>(IReadOnlyCollection<T> items, Predicate<T> predicate)
	{
		// An empty collection passes because All is true for no items; otherwise the first failing
		// item stops the scan.
		if(!items.All(item => predicate(item)))
			throw new ArgumentOutOfRangeException(nameof(items), $"All items must fulfill the predicate.");
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CheckSameSize<T1, T2>(IReadOnlyCollection<T1> arr0, IReadOnlyCollection<T2> arr1)
	{
		if(arr0.Count != arr1.Count)
			throw new ArgumentOutOfRangeException(nameof(arr0.Count), $"Arrays are not of the same length.");
	}


	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CheckCondition(bool condition, string name = "", string message = "Condition evaluated to false.")
	{
		if(!condition)
			throw new ArgumentException(message, name);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CheckNotNull<T>(T? obj, string name = "", string message = "Argument value is null.") where T : class
	{
		if(obj is null)
			throw new ArgumentNullException(name, message);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CheckNotNullOrWhiteSpace(string? str, string name = "", string message = "String value is null, empty or whitespace.")
	{
		if(string.IsNullOrWhiteSpace(str))
			throw new ArgumentException(message, name);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CheckNotNullOrEmpty<T>(IEnumerable<T>? items, string name = "", string message = "Collection is null or empty.")
	{
		// Null and empty are told apart: null raises ArgumentNullException, while an empty
		// sequence raises plain ArgumentException.
		if(items == null)
			throw new ArgumentNullException(name, message);
		// Any reads at most one element, so a lazily built sequence is started but not fully
		// enumerated.
		if(!items.Any())
			throw new ArgumentException(message, name);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CheckNotNullAndSameSize<T1, T2>(IReadOnlyCollection<T1>? arr1, IReadOnlyCollection<T2>? arr2, string name = "", string message = "Arrays are either null or are not of the same length.")
	{
		if(arr1 is null)
			throw new ArgumentNullException(name, message);
		if(arr2 is null)
			throw new ArgumentNullException(name, message);
		// A size mismatch throws without a parameter name, unlike the two null cases.
		if(arr1.Count != arr2.Count)
			throw new ArgumentException(message);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CheckNotNegative<T>(T value, string name = "", string message = "Value is negative.") where T : struct, IComparable
	{
		// default(T) is zero for the numeric structs, so -1 fails while 0 passes.
		if(value.CompareTo(default(T)) < 0)
			throw new ArgumentOutOfRangeException(name, message);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CheckPositive<T>(T value, string name = "", string message = "Value is zero or negative.") where T : struct, IComparable
	{
		// Unlike CheckNotNegative, zero itself is rejected here.
		if(value.CompareTo(default(T)) <= 0)
			throw new ArgumentOutOfRangeException(name, message);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void CheckIndex<T>(T index, T count, string name = "", string message = "Index is out of range.") where T : struct, IComparable
	{
		// Valid indexes run from zero up to count minus one: with count 3, 2 passes and 3 throws,
		// and a count of 0 rejects every index.
		if(index.CompareTo(default(T)) < 0)
			throw new ArgumentOutOfRangeException(name, message);
		if(index.CompareTo(count) >= 0)
			throw new ArgumentOutOfRangeException(name, message);
	}
	#endregion
}
