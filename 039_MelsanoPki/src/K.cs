/*
 * Extension helpers that compare byte arrays element by element and return the first element or
 * the emptiness of lists and arrays; each throws ArgumentNullException on a null argument.
 */
using System;
using System.Collections.Generic;

/// 
/// Some helper methods. This is placed outside any namespace.
/// 
static class K {

	internal static bool ByteArraySequenceEqual(this byte[] first, byte[] second) {
		if (first == null || second == null) {
			throw new ArgumentNullException();
		}

		// The same reference returns true at once, and arrays of different length are unequal
		// without comparing any bytes.
		if (first == second) {
			return true;
		}
		if (first.Length != second.Length) {
			return false;
		}
		for (int i = 0; i < first.Length; i++) {
			if (first[i] != second[i]) {
				return false;
			}
		}
		return true;
	}

	internal static T ListFirstOrDefault<T>(this List<T> list) {
		if (list == null) {
			throw new ArgumentNullException();
		}
		var count = list.Count;
		// An empty list yields default(T), for example null for a reference type or 0 for int.
		if (count > 0) {
			return list[0];
		} else {
			return default(T);
		}
	}

	internal static bool ListAny<T>(this List<T> list) {
		if (list == null) {
			throw new ArgumentNullException();
		}
		return list.Count != 0;
	}

	internal static T ArrayFirstOrDefault<T>(this T[] array) {
		if (array == null) {
			throw new ArgumentNullException();
		}
		var length = array.Length;
		if (length == 0) {
			return default(T);
		} else {
			return array[0];
		}
	}
}
