/*
 * Equality comparers that treat two certificate objects as equal when their thumbprint bytes
 * match, for use in hash-based collections and distinct queries. Hashing uses only the first four
 * thumbprint bytes.
 */
using Melsano.Pki;
using Melsano.Pki.Stores;
using Melsano.WebPki.CommonApi;
using Melsano.WebPkiCore.Store;
using System;

namespace Melsano.WebPkiCore.CommonApi
{
	public class CertificateModelComparer : IEqualityComparer<CertificateModel>
	{
		public bool Equals(CertificateModel? x, CertificateModel? y)
		{
			// A null on either side, even when both are null, compares unequal.
			if (x is null || y is null)
			{
				return false;
			}
			return x.Thumbprint.SequenceEqual(y.Thumbprint);
		}

		public int GetHashCode(CertificateModel obj)
		{
			// BitConverter reads the first four bytes as an int in machine byte order and throws
			// if the thumbprint is shorter than four bytes.
			return BitConverter.ToInt32(obj.Thumbprint, 0);
		}
	}

	public class PKCertificateWithKeyComparer : IEqualityComparer<PKCertificateWithKey>
	{
		public bool Equals(PKCertificateWithKey? x, PKCertificateWithKey? y)
		{
			if (x is null || y is null)
			{
				return false;
			}
			return x.Certificate.ThumbprintSHA256.SequenceEqual(y.Certificate.ThumbprintSHA256);
		}

		public int GetHashCode(PKCertificateWithKey obj)
		{
			return BitConverter.ToInt32(obj.Certificate.ThumbprintSHA256, 0);
		}
	}
}
