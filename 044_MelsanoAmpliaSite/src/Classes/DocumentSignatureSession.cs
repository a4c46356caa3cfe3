/*
 * Groups a blob ID with the hash to sign and the digest algorithm behind that hash.
 */
using System;
using Microsoft.AspNetCore.Http;
using Melsano.Amplia.Api;
using Melsano.Pki;

namespace Melsano.Amplia.Site.Classes
{
	public class DocumentSignatureSession
	{
		public Guid BlobId { get; set; }
		public byte[] ToSignHash { get; set; }
		public DigestAlgorithms DigestAlgorithm { get; set; }
	}
}
