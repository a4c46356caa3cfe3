using System.Collections.Generic;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace Melsano.Pki
{
	/// <summary>
	/// Members of the BouncyCastle 1.x API that the code calls, on the served BouncyCastle 2.x
	/// types that replaced them.
	/// </summary>
	internal static class BcCompat
	{
		/// <summary>
		/// BouncyCastle 1.x built sets and sequences by adding to them; the code now gathers the
		/// elements in a vector and wraps it.
		/// </summary>
		internal static void AddObject(this Asn1EncodableVector vector, Asn1Encodable obj) => vector.Add(obj);

		extension(X509Name name)
		{
			internal IList<string> GetValues(DerObjectIdentifier oid) => name.GetValueList(oid);
		}

		extension(PolicyQualifierInfo info)
		{
			internal DerObjectIdentifier policyQualifierId => info.PolicyQualifierId;

			internal Asn1Encodable qualifier => info.Qualifier;
		}

		extension(UserNotice notice)
		{
			internal NoticeReference noticeRef => notice.NoticeRef;

			internal DisplayText explicitText => notice.ExplicitText;
		}

		extension(NoticeReference reference)
		{
			internal DisplayText organization => reference.Organization;

			internal Asn1Sequence noticeNumbers => new DerSequence(reference.GetNoticeNumbers());
		}

		extension(Org.BouncyCastle.Ocsp.RespID respId)
		{
			internal Org.BouncyCastle.Asn1.Ocsp.ResponderID id => respId.ToAsn1Object();
		}

		extension(DerInteger integer)
		{
			/// <summary>
			/// The two's complement content octets of the INTEGER.
			/// </summary>
			internal byte[] Bytes => integer.Value.ToByteArray();
		}
	}
}
