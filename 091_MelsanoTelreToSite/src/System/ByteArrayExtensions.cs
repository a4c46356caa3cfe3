using Melsano.Spa.Engine;

namespace System;

public static class ByteArrayExtensions
{
    /// <summary>
    /// Hexadecimal text of the bytes, as the engine writes digests and thumbprints.
    /// </summary>
    public static string ConvertToHexString(this byte[] bytes) => EngineUtil.ConvertToHexString(bytes);
}
