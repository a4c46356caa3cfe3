/*
 * Encodes license and revocation-status fields as length-prefixed records in a stream: each value
 * is a two-byte length in platform byte order followed by that many bytes, and a zero length
 * stands for null. The typed Read and Write overloads all go through the byte-array pair, so
 * values must be read back in the same order and with the same types they were written. Dates
 * travel as UTC ticks after second-precision normalization.
 */
using System;
using System.IO;
using System.Text;

namespace Melsano.Pki.Util.Licensing {
	internal class LicenseEncoding {
		#region Reading/Writing

		/// <summary>
		/// With useNulls false a zero-length record throws, so callers pass true only for fields
		/// that may be absent.
		/// </summary>
		public static byte[] Read(Stream stream, bool useNulls = false) {
			var lenBytes = new byte[2];
			if (stream.Read(lenBytes, 0, 2) < 2) {
				throw new Exception("Not enough data to read.");
			}

			// Example: prefix bytes 10 00 give a length of 16 on a little-endian machine, as a
			// Guid record does.
			short len = BitConverter.ToInt16(lenBytes, 0);
			if (len == 0) {
				if (useNulls)
					return null;
				else
					throw new Exception("Trying to read a non-null byte array from a null value.");
			}

			var bytes = new byte[(int)len];
			if (stream.Read(bytes, 0, (int)len) < len) {
				throw new Exception("Not enough data to read.");
			}

			return bytes;
		}

		public static void Write(Stream stream, byte[] bytes) {
			if (bytes == null) {
				WriteNull(stream);
				return;
			}

			// An empty array produces the same 00 00 prefix that WriteNull writes and no payload,
			// so it reads back as null or throws.
			var lenBytes = BitConverter.GetBytes((short)bytes.Length);
			stream.Write(lenBytes, 0, lenBytes.Length);
			stream.Write(bytes, 0, bytes.Length);
		}

		public static void WriteNull(Stream stream) {
			var lenBytes = new byte[2];
			stream.Write(lenBytes, 0, lenBytes.Length);
		}

		public static string ReadString(Stream stream, bool useNulls = false) {
			var bytes = Read(stream, useNulls);
			if (bytes == null)
				return null;

			return System.Text.Encoding.UTF8.GetString(bytes);
		}

		public static void Write(Stream stream, string value) {
			// Null and empty strings both become the zero-length record, so an empty value cannot
			// round-trip as empty.
			if (string.IsNullOrEmpty(value)) {
				WriteNull(stream);
				return;
			}

			var bytes = System.Text.Encoding.UTF8.GetBytes(value);

			Write(stream, bytes);
		}

		public static DateTimeOffset ReadDateTimeOffset(Stream stream) {
			// The offset is always zero because Write stores UtcTicks, so the original offset is
			// not kept.
			return new DateTimeOffset(BitConverter.ToInt64(LicenseEncoding.Read(stream), 0), TimeSpan.Zero);
		}

		public static DateTimeOffset? ReadDateTimeOffset(Stream stream, bool useNulls) {
			var bytes = Read(stream, useNulls);
			if (bytes == null)
				return null;

			return new DateTimeOffset(BitConverter.ToInt64(bytes, 0), TimeSpan.Zero);
		}

		public static void Write(Stream stream, DateTimeOffset? value) {
			if (value == null) {
				WriteNull(stream);
				return;
			}

			// Normalizing first drops sub-second ticks, matching the whole-second text the XML
			// form stores.
			Write(stream, BitConverter.GetBytes(Normalize(value.Value).UtcTicks));
		}

		public static bool ReadBool(Stream stream) {
			var bytes = LicenseEncoding.Read(stream);
			if (bytes.Length != 1)
				throw new Exception("Expecting a boolean byte array, but got a length of " + bytes.Length);

			return Convert.ToBoolean(bytes[0]);
		}

		public static void Write(Stream stream, bool value) {
			// Convert.ToByte gives 1 for true and 0 for false, and ReadBool treats any nonzero
			// byte as true.
			LicenseEncoding.Write(stream, new byte[] { Convert.ToByte(value) });
		}

		public static Guid ReadGuid(Stream stream) {
			return new Guid(LicenseEncoding.Read(stream));
		}

		public static void Write(Stream stream, Guid value) {
			LicenseEncoding.Write(stream, value.ToByteArray());
		}

		public static Version ReadVersion(Stream stream, bool useNulls = false) {
			var value = ReadString(stream, useNulls);
			if (value == null)
				return null;

			return new Version(value);
		}

		public static void Write(Stream stream, Version value) {
			if (value == null) {
				WriteNull(stream);
				return;
			}

			Write(stream, value.ToString());
		}

		public static int ReadInt(Stream stream) {
			return BitConverter.ToInt32(LicenseEncoding.Read(stream), 0);
		}

		public static void Write(Stream stream, int value) {
			LicenseEncoding.Write(stream, System.BitConverter.GetBytes(value));
		}

		#endregion

		#region Normalization

		/// <summary>
		/// Normalizes a date and time value that needs to be serialized in XML or binary to avoid any chance
		/// of encoding more precision than needed.
		/// </summary>
		/// <param name="value">The DateTimeOffset value.</param>
		/// <returns>The normalized DateTimeOffset value.</returns>
		public static DateTimeOffset Normalize(DateTimeOffset value) {
			// Example: 10:15:42.750 at offset +03:00 formats to whole seconds with offset +03:00,
			// and parsing it back yields 10:15:42 at the same offset.
			var str = value.ToString("yyyy-MM-dd HH:mm:sszzz");
			return DateTimeOffset.Parse(str);
		}
		#endregion
	}
}
