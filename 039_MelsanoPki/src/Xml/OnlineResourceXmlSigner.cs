/*
 * Signs a resource named by a URI as detached content. SetToSignResourceUri records the URI and
 * VerifyParameters requires it. AddReferences downloads the bytes on first use and digests them
 * under that URI, and the bytes stay cached until a different URI is set. The URI is also what
 * travels as transfer data, so SetToSignEntityTransferData rebuilds the same state from the output
 * of GetToSignEntityTransferData.
 */
using System.Runtime.CompilerServices;
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Security.Cryptography.Xml;


namespace Melsano.Pki.Xml {

	public class OnlineResourceXmlSigner : XmlSigner {
		private string _resourceUri;
		private byte[] _resourceContent;

		public OnlineResourceXmlSigner() {
		}

		private protected override XmlSignedEntityTypes GetToBeSignedEntityType() {
			return XmlSignedEntityTypes.DetachedResource;
		}

		/// <summary>
		/// Sets a resource for which this signature is to be used as a detached contents signature
		/// </summary>
		/// 
		public void SetToSignResourceUri(string uri) {
			if (string.IsNullOrEmpty(uri)) throw new ArgumentException();
                        
            // Setting the same URI again keeps the cached bytes. A new URI discards them, so the
            // next reference downloads fresh content.
            if (_resourceUri != uri) {
                _resourceContent = null;
            }
            _resourceUri = uri;
		}

		/// <summary>
		/// Verifies if the corresponding fields are filled in the correct way
		/// according to the signature model. Must be called after 
		/// the corresponding values are properly filled and before
		/// any computing action.
		/// </summary>
		protected override void VerifyParameters(bool computeSignature) {
			base.VerifyParameters(computeSignature);

            if (string.IsNullOrEmpty(_resourceUri))
				throw new Exception("OnlineResourceXmlSigner requer um recurso URI");
		}

		/// <summary>
		/// Creates a reference for the resource as detached-content signature.
		/// </summary>
		protected override void AddReferences(SignedXml signedXml, DigestAlgorithm digestAlgorithm, XmlPolicySpec policy) {
			// The digest is taken from the downloaded stream, while the URI is still written into
			// the reference.
			var reference = new Reference(new MemoryStream(getResourceContent())) {
				Uri = _resourceUri,
				DigestMethod = digestAlgorithm.XmlUri
			};

			signedXml.AddReference(reference);
		}

		protected override byte[] GetToSignEntityTransferData() {
            return Encoding.UTF8.GetBytes(_resourceUri);
		}

		protected override void SetToSignEntityTransferData(byte[] transferData) {
            var uri = Encoding.UTF8.GetString(transferData);
            // Goes through the setter, so empty transfer data fails with ArgumentException and a
            // changed URI clears the cache.
            SetToSignResourceUri(uri);
		}

        private byte[] getResourceContent() {
            if (_resourceContent == null) {
                try {
                    var webClient = new WebClient();
                    _resourceContent = webClient.DownloadData(_resourceUri);
                } catch (Exception ex) {
                    // Any download failure is rethrown with the URI in the message and the
                    // original error as the inner exception.
                    throw new Exception("Failed to download resource " + _resourceUri, ex);
                }
            }

            return _resourceContent;
        }
	}
}
