/*
 * Signs the whole XML document held by the base XmlSigner. VerifyParameters insists that the
 * document is present, and AddReferences adds one reference whose empty URI selects that entire
 * document.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.Xml;

namespace Melsano.Pki.Xml {

	public class FullXmlSigner : XmlSigner {

		public FullXmlSigner() {
		}


		private protected override XmlSignedEntityTypes GetToBeSignedEntityType() {
			return XmlSignedEntityTypes.FullXml;
		}

		/// <summary>
		/// Verifies if the corresponding fields are filled in the correct way
		/// according to the signature model. Must be called after 
		/// the corresponding values are properly filled and before
		/// any computing action.
		/// </summary>
		protected override void VerifyParameters(bool computeSignature) {
			base.VerifyParameters(computeSignature);

			if (xmlDocument == null)
				throw new InvalidOperationException("FullXmlSigner requer um Xml Document");

		}

		/// <summary>
		/// Creates a reference for the whole document
		/// as attached-content signature.
		/// </summary>
		protected override void AddReferences(SignedXml signedXml, DigestAlgorithm digestAlgorithm, XmlPolicySpec policy) {
			// An empty URI is the XMLDSIG form for the whole containing document. The transforms
			// are filled in before AddReference, so they are part of the digested reference.
			var reference = new Reference {
				Uri = string.Empty,
				DigestMethod = digestAlgorithm.XmlUri
			};

			FulfillTransformations(reference);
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
