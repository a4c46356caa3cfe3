/*
 * Reads all of a stream as ASCII text and finds the first candidate PEM label whose BEGIN and END
 * markers both appear. It Base64-decodes the text between those markers and returns it as an ASN.1
 * sequence. The result is null when no label matches or the body is blank, and an IOException is
 * thrown when the body is not a sequence.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using BCUtils = Org.BouncyCastle.Utilities;
using BCEncoders = Org.BouncyCastle.Utilities.Encoders;
using BCAsn1 = Org.BouncyCastle.Asn1;
using BCX509 = Org.BouncyCastle.Asn1.X509;
using BCPkcs = Org.BouncyCastle.Asn1.Pkcs;
using BCPkixAc = Org.BouncyCastle.Asn1.X509.AttributeCertificate;

namespace Melsano.Pki.Util
{
	internal class PkiPemParser
	{
		private readonly IEnumerable<string> PossiblePemHeaders;

		public PkiPemParser(PemObjects type)
		{
			// Candidate labels are fixed here from the PemObjects value, and ReadPemObject tries
			// them in this enumeration order.
			this.PossiblePemHeaders = InternalUtil.GetPossiblePemHeaders(type);
		}

		internal BCAsn1.Asn1Sequence ReadPemObject(Stream stream)
		{
			string pem;
			// Disposing the StreamReader also closes the caller's stream, so the stream cannot be
			// read again after this call.
			using (StreamReader rd = new StreamReader(stream, Encoding.ASCII))
			{
				pem = rd.ReadToEnd();
			}
			int start;
			int end;
			// The first label in list order that has both markers wins, even if another label's
			// block appears earlier in the text.
			foreach (string pemHeader in PossiblePemHeaders)
			{
				string beginPem = "-----BEGIN " + pemHeader + "-----";
				string endPem = "-----END " + pemHeader + "-----";
				start = pem.IndexOf(beginPem, StringComparison.Ordinal);
				// A BEGIN marker with no matching END marker does not fail; the loop simply moves
				// on to the next label.
				if (start >= 0)
				{
					start += beginPem.Length;
					end = pem.IndexOf(endPem, start, StringComparison.Ordinal);
					if (end >= 0)
					{
						string pemContent = pem.Substring(start, end - start);

						// A body of only whitespace returns null instead of reaching the Base64
						// decoder.
						if (pemContent.Trim().Length == 0)
						{
							return null;
						}
						BCAsn1.Asn1Object obj = BCAsn1.Asn1Object.FromByteArray(BCEncoders.Base64.Decode(pemContent));
						if (!(obj is BCAsn1.Asn1Sequence))
						{
							throw new IOException("Malformed sequence in PEM data");
						}
						return (BCAsn1.Asn1Sequence)obj;
					}
				}
			}
			return null;
		}
	}
}
