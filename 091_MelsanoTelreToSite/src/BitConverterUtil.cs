/*
 * Converts long and int values to big-endian byte arrays and back, on any host byte order. Each
 * method runs the platform conversion through one shared helper that reverses the bytes only on
 * little-endian machines.
 */
using System;
using System.Linq;

namespace Melsano.TelreTo.Site;

public static class BitConverterUtil {

    /// <summary>
    /// Reverses the given array in place and returns that same array, so callers see their own
    /// input changed.
    /// </summary>
    private static byte[] reverseIfOnLittleEndianSystem(byte[] bytes) {
        if (BitConverter.IsLittleEndian) {
            Array.Reverse(bytes);
        }
        return bytes;
    }

    public static byte[] ToBytesBigEndian(long value) {
        return reverseIfOnLittleEndianSystem(BitConverter.GetBytes(value));
    }

    public static byte[] ToBytesBigEndian(int value) {
        return reverseIfOnLittleEndianSystem(BitConverter.GetBytes(value));
    }

    /// <summary>
    /// Expects 8 big-endian bytes, for example 00 00 00 00 00 00 01 02 gives 258; the caller's
    /// array is reversed in place on little-endian hosts.
    /// </summary>
    public static long BytesBigEndianToLong(byte[] bytes) {
        return BitConverter.ToInt64(reverseIfOnLittleEndianSystem(bytes));
    }
}
