/*
 * Helpers for a length-prefixed binary format. Each element is a two-byte length from
 * BitConverter, in the machine's byte order, followed by that many bytes; a zero length marks
 * null. Typed readers and writers for strings (UTF-8), dates (UTC ticks), bools, Guids, Versions
 * (as text) and ints are all built on Read and Write. That keeps licenses and activations in one
 * consistent encoding, as long as values are read back in the order they were written.
 */
using af.O;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Melsano.PkiExpress.Licensing
{
    /// <summary>
    /// Utilitary class for encoding licenses into a stream.
    /// </summary>
    internal class LicenseEncoding
    {
        /// <summary>
        /// Read an element (byte array) from the stream. A length was previously written, so that it can be read before the actual array.
        /// </summary>
        /// <returns>The element read from the stream.</returns>
        public static byte[] Read(Stream stream, bool acceptNull = false)
        {
            // Reads the two-byte length, then the data. A short stream throws. A zero length gives
            // null only when acceptNull is set. Example on a little-endian machine: bytes 03 00
            // followed by three bytes give a three-byte array.
            byte[] buffer = new byte[2];
            if (stream.Read(buffer, 0, 2) < 2)
            {
                throw new Exception("Unexpected end of license");
            }
            short length = BitConverter.ToInt16(buffer, 0);
            if (length == 0)
            {
                if (acceptNull)
                {
                    return null;
                }
                else
                {
                    throw new Exception("Unexpected empty element");
                }
            }
            byte[] data = new byte[length];
            if (stream.Read(data, 0, length) < length)
            {
                throw new Exception("Unexpected end of license");
            }
            return data;
        }

        /// <summary>
        /// Writes an element (byte array) to the stream. Before the element, a sequence indicating its length is written, while a zero length indicates that it is a null element.
        /// </summary>
        /// <param name="element">The element to write to the stream.</param>
        public static void Write(Stream stream, byte[] element)
        {
            if (element == null)
            {
                WriteNull(stream);
                return;
            }
            // The length is written as a short before the data. Example: a five-byte array becomes
            // 05 00 and then the five bytes on a little-endian machine.
            byte[] lengthArray = BitConverter.GetBytes((short)element.Length);
            stream.Write(lengthArray, 0, lengthArray.Length);
            stream.Write(element, 0, element.Length);
        }

        /// <summary>
        /// Write a null element to the stream.
        /// </summary>
        public static void WriteNull(Stream stream)
        {
            // Two zero bytes are a zero length, which Read treats as null.
            byte[] empty = new byte[2];
            stream.Write(empty, 0, empty.Length);
        }

        /// <summary>
        /// Reads a string from the stream as an array of bytes with UTF-8 encoding.
        /// </summary>
        public static string ReadString(Stream stream, bool acceptNull = false)
        {
            byte[] data = Read(stream, acceptNull);
            if (data == null)
            {
                return null;
            }
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Writes a string to the stream as an array of bytes with UTF-8 encoding.
        /// </summary>
        /// <param name="s">The string to write to the stream.</param>
        public static void Write(Stream stream, string s)
        {
            // An empty string is written as null, so it reads back as null with acceptNull and
            // throws without it.
            if (string.IsNullOrEmpty(s))
            {
                WriteNull(stream);
                return;
            }
            Write(stream, Encoding.UTF8.GetBytes(s));
        }

        /// <summary>
        /// Reads a date from the stream as an array of bytes holding its UTC ticks.
        /// </summary>
        /// <returns>The date read from the stream.</returns>
        public static DateTimeOffset ReadDateTimeOffset(Stream stream)
        {
            // Read is called without acceptNull, so a null element throws. The ticks are taken as
            // UTC, so the decoded date always has a zero offset.
            return new DateTimeOffset(BitConverter.ToInt64(Read(stream), 0), TimeSpan.Zero);
        }

        /// <summary>
        /// Reads a date from the stream as an array of bytes holding its UTC ticks.
        /// </summary>
        /// <returns>The date read from the stream.</returns>
        public static DateTimeOffset? ReadDateTimeOffset(Stream stream, bool acceptNull)
        {
            // With acceptNull a null element gives a null date; without it Read throws.
            byte[] read = Read(stream, acceptNull);
            if (read == null)
            {
                return null;
            }
            return new DateTimeOffset(BitConverter.ToInt64(read, 0), TimeSpan.Zero);
        }

        /// <summary>
        /// Writes a date to the stream as an array of bytes holding its UTC ticks.
        /// </summary>
        /// <param name="date">The date to write to the stream.</param>
        public static void Write(Stream stream, DateTimeOffset? date)
        {
            if (date == null)
            {
                WriteNull(stream);
                return;
            }
            // The date is normalized first and then stored as its UTC ticks in eight bytes.
            Write(stream, BitConverter.GetBytes(Normalize(date.Value).UtcTicks));
        }

        /// <summary>
        /// Reads a boolean from the stream as a single byte element.
        /// </summary>
        /// <returns>The boolean read from the stream.</returns>
        public static bool ReadBool(Stream stream)
        {
            var read = Read(stream);
            if (read.Length != 1)
            {
                throw new Exception("Expected 1 byte, read: " + read.Length);
            }
            // Any non-zero byte reads as true.
            return Convert.ToBoolean(read[0]);
        }

        /// <summary>
        /// Writes a boolean to the stream as a single byte element.
        /// </summary>
        /// <param name="value">The boolean to write to the stream.</param>
        public static void Write(Stream stream, bool value)
        {
            Write(stream, new byte[] { Convert.ToByte(value) });
        }

        /// <summary>
        /// Reads a Guid from the stream as an array of bytes.
        /// </summary>
        /// <returns>The Guid read from the stream.</returns>
        public static Guid ReadGuid(Stream stream)
        {
            // The Guid constructor needs exactly 16 bytes, which ToByteArray in the matching
            // writer always produces.
            return new Guid(Read(stream));
        }

        /// <summary>
        /// Writes a Guid to the stream as an array of bytes.
        /// </summary>
        /// <param name="guid">The Guid to write to the stream.</param>
        public static void Write(Stream stream, Guid guid)
        {
            Write(stream, guid.ToByteArray());
        }

        /// <summary>
        /// Reads a Version from the stream as an array of bytes with UTF-8 encoding.
        /// </summary>
        /// <returns>The Version read from the stream.</returns>
        public static Version ReadVersion(Stream stream, bool acceptNull = false)
        {
            string readString = ReadString(stream, acceptNull);
            if (readString == null)
            {
                return null;
            }
            // new Version throws on text it cannot parse, such as "abc".
            return new Version(readString);
        }

        /// <summary>
        /// Writes a Version to the stream as an array of bytes with UTF-8 encoding.
        /// </summary>
        /// <param name="version">The Version to write to the stream.</param>
        public static void Write(Stream stream, Version version)
        {
            if (version == null)
            {
                WriteNull(stream);
                return;
            }
            Write(stream, version.ToString());
        }

        /// <summary>
        /// Reads an int from the stream as an array of bytes.
        /// </summary>
        /// <returns>The int read from the stream.</returns>
        public static int ReadInt(Stream stream)
        {
            // BitConverter.ToInt32 needs at least four bytes in the element.
            return BitConverter.ToInt32(Read(stream), 0);
        }

        /// <summary>
        /// Writes an int to the stream as an array of bytes.
        /// </summary>
        /// <param name="i">The int to write to the stream.</param>
        public static void Write(Stream stream, int i)
        {
            // Always four bytes, so ReadInt reads it back in the same byte order.
            Write(stream, BitConverter.GetBytes(i));
        }

        /// <summary>
        /// Normalizes a date by converting it to a round-trip string and parsing it back.
        /// </summary>
        /// <param name="date">The date to normalize.</param>
        /// <returns>The normalized date.</returns>
        public static DateTimeOffset Normalize(DateTimeOffset date)
        {
            // Dates pass through this text round trip before they go into both the binary body and
            // the XML, so both encodings are built from the same parsed value.
            return DateTimeOffset.Parse(date.ToString("o"));
        }

        /// <summary>
        /// Reads exactly expected.Length bytes and returns false if the stream is shorter or the
        /// bytes differ; the stream is left past whatever was read.
        /// </summary>
        public static bool ReadAndCheckHeader(Stream stream, byte[] expected)
        {
            var header = new byte[expected.Length];
            if (stream.Read(header, 0, header.Length) < header.Length)
            {
                return false;
            }
            return Optimized.ByteArraySequenceEqual(header, expected);
        }
    }
}
