/*
 * Turns a counter, optionally followed by challenge bytes, into a fixed-length decimal code using
 * an HMAC signer and the dynamic truncation of HOTP. The constructors reduce to a signing function
 * plus a digit count, the GenerateResponseCode overloads all end in the byte-array one, and the
 * Verify methods regenerate codes and compare the strings.
 */
using System;
using System.Security.Cryptography;
using Melsano.CrossAuthenticator;

namespace Melsano.CrossAuthenticator.Otp
{
	/// <summary>
	/// An HMAC-Based One-Time Password (HOTP) generator.
	/// http://www.ietf.org/rfc/rfc4226.txt
	/// </summary>
	internal class PasscodeGenerator
	{
		static readonly int MAX_PASSCODE_LENGTH = 9;
		public static readonly int INTERVAL = 30;
		static readonly int PASS_CODE_LENGTH = 6;
		static readonly int ADJACENT_INTERVALS = 1;
		/// <summary>
		/// Powers of ten indexed by digit count, so a codeLength of at most 9 selects the modulus,
		/// e.g. index 6 gives 1000000.
		/// </summary>
		static readonly int[] DIGITS_POWER = new int[]
			 // 0 1  2   3    4     5      6       7        8         9
			{ 1, 10, 100, 1000, 10000, 100000, 1000000, 10000000, 100000000, 1000000000 };

		readonly Func<byte[], byte[]> Sign;
		readonly int codeLength;


		public PasscodeGenerator(HMAC hmac)
			 : this(hmac, PASS_CODE_LENGTH)
		{
		}

		public PasscodeGenerator(Func<byte[], byte[]> sign)
			 : this(sign, PASS_CODE_LENGTH)
		{
		}

		public PasscodeGenerator(HMAC hmac, int passCodeLength)
			: this((byte[] data) => hmac.ComputeHash(data), passCodeLength)
		{
		}

		public PasscodeGenerator(Func<byte[], byte[]> sign, int passCodeLength)
		{
			if (passCodeLength < 0 || passCodeLength > MAX_PASSCODE_LENGTH)
				throw new ArgumentException(
								string.Format("PassCodeLength must be between 1 and {0} digits",
								MAX_PASSCODE_LENGTH));

			Sign = sign;
			codeLength = passCodeLength;
		}

		/// <summary>
		/// Left-pads with zeros to codeLength, e.g. 42 with six digits becomes 000042.
		/// </summary>
		string PadOutput(int value)
		{
			string result = value.ToString();
			for (int i = result.Length; i < codeLength; i++)
				result = "0" + result;

			return result;
		}

		/// <param name="state">The OTP decimal time steps</param>
		public string GenerateResponseCode(long state)
		{
			byte[] counter = ConvertToBytes((ulong)state);
			return GenerateResponseCode(counter);
		}

		/// <param name="state">The OTP decimal time steps</param>
		/// <param name="challenge">An unencoded alphanumeric string decimal time steps</param>
		public string GenerateResponseCode(long state, byte[] challenge)
		{
			if (challenge == null)
				return GenerateResponseCode(state);

			byte[] counter = ConvertToBytes((ulong)state);
			byte[] value = new byte[counter.Length + challenge.Length];

			// input = C + Q; where
			// C = decimal state
			// Q = challenge (as bytes of the string) 
			Array.ConstrainedCopy(counter, 0, value, 0, counter.Length);
			Array.ConstrainedCopy(challenge, 0, value, counter.Length, challenge.Length);

			return GenerateResponseCode(value);
		}

		/// <summary>
		/// Writes the value as 8 big-endian bytes, filling from the last byte, so 1 gives 00 00 00
		/// 00 00 00 00 01 and 0 leaves all eight bytes zero.
		/// </summary>
		byte[] ConvertToBytes(ulong input)
		{
			byte[] result = new byte[8];

			int i = 0;
			while (input != 0)
			{
				result[7 - i] = (byte)(input & 0xff);
				input >>= 8;
				i += 1;
			}

			return result;
		}

		public string GenerateResponseCode(byte[] challenge)
		{
			byte[] hash = Sign(challenge);
			// The offset is the low four bits of the last hash byte, 0 to 15, so the hash must be
			// at least 19 bytes long for the four reads below; masking the first byte with 0x7f
			// keeps the 31-bit result non-negative.
			int offset = hash[hash.Length - 1] & 0xf;
			int binary =
			  ((hash[offset] & 0x7f) << 24) |
			  ((hash[offset + 1] & 0xff) << 16) |
			  ((hash[offset + 2] & 0xff) << 8) |
			  (hash[offset + 3] & 0xff);

			// For example 1234567 with six digits leaves 234567.
			int otp = binary % DIGITS_POWER[codeLength];
			return PadOutput(otp);
		}

		public bool VerifyRespondeCode(long challenge, string response)
		{
			return GenerateResponseCode(challenge, null).Equals(response);
		}

		public bool VerifyTimeoutCode(long currentInterval, string timeoutCode)
		{
			return VerifyTimeoutCode(timeoutCode, currentInterval, ADJACENT_INTERVALS, ADJACENT_INTERVALS);
		}

		bool VerifyTimeoutCode(string timeoutCode, long currentInterval, int pastIntervals, int futureIntervals)
		{
			pastIntervals = Math.Max(pastIntervals, 0);
			futureIntervals = Math.Max(futureIntervals, 0);

			// With one interval on each side this checks current+1, current and current-1, since i
			// is subtracted.
			for (int i = -pastIntervals; i <= futureIntervals; i++)
			{
				long value = currentInterval - i;
				if (GenerateResponseCode(value, null).Equals(timeoutCode))
					return true;
			}
			return false;
		}
	}
}
