/*
 * Extension helpers on lists and byte arrays that throw ArgumentNullException for null input
 * rather than treating it as empty.
 */
using System;
using System.Collections.Generic;

namespace Melsano.WebPKI.API {
    static class CollectionUtil {
        internal static bool ListAny<T>(this List<T> t) {
            if (t == null) {
                throw new ArgumentNullException();
            }
            return t.Count != 0;
        }
        internal static bool ByteArraySequenceEqual(this byte[] b1, byte[] b2) {
            if (b1 == null || b2 == null) {
                throw new ArgumentNullException();
            }

            // The same instance short-circuits; otherwise lengths and then bytes are compared, so
            // {1,2} and {1,3} return false at index 1.
            if (b1 == b2) {
                return true;
            }

            if (b1.Length != b2.Length) {
                return false;
            }

            for (int i = 0; i < b1.Length; i++) {
                if (b1[i] != b2[i]) {
                    return false;
                }
            }

            return true;
        }
    }
}
