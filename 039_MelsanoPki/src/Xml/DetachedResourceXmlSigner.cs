/*
 * Signs an external byte array as detached content. Callers pass the bytes and an optional URI to
 * SetToSignDetachedResource. VerifyParameters refuses to go on until bytes are present, and
 * AddReferences digests those bytes into a single reference on the SignedXml. Only the digest and
 * the URI end up in the reference; the bytes are read from a stream.
 */
using System.Runtime.CompilerServices;
using System;
using System.IO;
using System.Security.Cryptography.Xml;


namespace Melsano.Pki.Xml {
	public class DetachedResourceXmlSigner : XmlSigner {
		private string _detachedResourceUri;
		private byte[] _detachedResourceContent;

		public DetachedResourceXmlSigner() {
		}

		private protected override XmlSignedEntityTypes GetToBeSignedEntityType() {
			return XmlSignedEntityTypes.DetachedResource;
		}

		/// <summary>
		/// Sets a resource for which this signature is to be used as a detached contents signature
		/// </summary>
		/// 
		public void SetToSignDetachedResource(byte[] content, string uri) {
			// Null or empty content is rejected here, but a null URI is accepted and later
			// produces a reference with no URI.
			if (content == null || content.Length == 0) throw new ArgumentException();
			_detachedResourceContent = content;
			_detachedResourceUri = uri;
		}

		/// <summary>
		/// Verifies if the corresponding fields are filled in the correct way
		/// according to the signature model. Must be called after 
		/// the corresponding values are properly filled and before
		/// any computing action.
		/// </summary>
		protected override void VerifyParameters(bool computeSignature) {
			base.VerifyParameters(computeSignature);

			if (_detachedResourceContent == null) throw new Exception("DetachedResourceXmlSigner requer um resource de content destacado");

		}

		/// <summary>
		/// Creates a reference for the resource as detached-content signature.
		/// </summary>
		protected override void AddReferences(SignedXml signedXml, DigestAlgorithm digestAlgorithm, XmlPolicySpec policy) {
			// The stream supplies the bytes to digest, so the URI is never dereferenced. An empty
			// URI string is turned into null, so the reference then carries no URI at all.
			var reference = new Reference(new MemoryStream(_detachedResourceContent)) {
				Uri = string.IsNullOrEmpty(_detachedResourceUri) ? null : _detachedResourceUri,
				DigestMethod = digestAlgorithm.XmlUri
			};

			signedXml.AddReference(reference);
		}

		protected override byte[] GetToSignEntityTransferData() {
			return null;
		}

		/// <summary>
		/// Transfer data is not used by this signer: the getter returns null and incoming data is
		/// ignored.
		/// </summary>
		protected override void SetToSignEntityTransferData(byte[] transferData) {
		}

	}
}
