/*
 * Converts integers to and from byte arrays in a fixed byte order, whatever the machine's own
 * order, by reversing BitConverter's native-order bytes when the two orders differ.
 */
namespace Melsano.TelreTo.Site;

public static class AppBitConverter {

  private static byte[] reverseIfOnLittleEndianSystem(byte[] bytes) {
    if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
    return bytes;
  }

  private static byte[] reverseIfNotOnLittleEndianSystem(byte[] bytes) {
    if (!BitConverter.IsLittleEndian) Array.Reverse(bytes);
    return bytes;
  }

  public static byte[] ToBytesBigEndian(long value) {
    return reverseIfOnLittleEndianSystem(BitConverter.GetBytes(value));
  }

  public static byte[] ToBytesBigEndian(int value) {
    return reverseIfOnLittleEndianSystem(BitConverter.GetBytes(value));
  }

  public static byte[] ToBytesLittleEndian(short value) {
    return reverseIfNotOnLittleEndianSystem(BitConverter.GetBytes(value));
  }

  /// <summary>
  /// On little-endian machines the passed array is reversed in place, so the caller sees its bytes
  /// changed.
  /// </summary>
  public static long BytesBigEndianToLong(byte[] bytes) {
    return BitConverter.ToInt64(reverseIfOnLittleEndianSystem(bytes));
  }

  public static short ToInt16LittleEndian(byte[] bytes) {
    if (BitConverter.IsLittleEndian) {
      return BitConverter.ToInt16(bytes);
    } else {
      // Works on a copy so the caller's array stays as given.
      byte[] bytes2 = new byte[bytes.Length];
      Array.Copy(bytes, bytes2, bytes.Length);
      Array.Reverse(bytes2);
      return BitConverter.ToInt16(bytes2);
    }
  }

  public static void WriteBytesLittleEndian(Span<byte> destination, ulong value) {
    // Throws when destination is shorter than 8 bytes; only the first 8 bytes are written.
    if (!BitConverter.TryWriteBytes(destination, value)) throw new Exception("TryWriteBytes() failed");
    if (!BitConverter.IsLittleEndian) destination.Reverse();
  }

}
