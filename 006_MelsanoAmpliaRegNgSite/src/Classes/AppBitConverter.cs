namespace Melsano.AmpliaRegNg.Site.Classes;

/// <summary>
/// Utility functions for working with byte arrays.
/// </summary>
public static class AppBitConverter
{
    /// <summary>
    /// Returns the specified 16-bit signed integer value as a byte array in little-endian order
    /// </summary>
    public static byte[] GetBytesLittleEndian(short value)
    {
        var bytes = BitConverter.GetBytes(value);

        // BitConverter follows machine order; reversing on big-endian hosts keeps output fixed.
        // Example: 0x0102 gives { 0x02, 0x01 }.
        if (!BitConverter.IsLittleEndian)
        {
            Array.Reverse(bytes);
        }

        return bytes;
    }


    /// <summary>
    /// Returns a 16-bit signed integer converted from a byte array in little-endian order
    /// </summary>
    public static short ToInt16LittleEndian(byte[] bytes)
    {
        if (BitConverter.IsLittleEndian)
        {
            return BitConverter.ToInt16(bytes);
        }

        // Reverses a copy so the caller's array is never modified.
        var localBytes = new byte[bytes.Length];
        Array.Copy(bytes, localBytes, bytes.Length);

        Array.Reverse(localBytes);
        return BitConverter.ToInt16(localBytes);
    }

    /// <summary>
    /// Writes a 64-bit unsigned integer in little-endian format to the byte span. The system architechture is considered to write in little or big endian format
    /// </summary>
    public static void WriteBytesLittleEndian(Span<byte> destination, ulong value)
    {
        // TryWriteBytes returns false when the destination holds fewer than 8 bytes.
        if (!BitConverter.TryWriteBytes(destination, value))
        {
            throw new Exception("TryWriteBytes() failed");
        }

        // Big-endian hosts write the most significant byte first, so the span is reversed to get
        // little-endian order.
        if (!BitConverter.IsLittleEndian)
        {
            destination.Reverse();
        }
    }
}
