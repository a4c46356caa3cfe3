using System;
using System.Collections.Generic;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml.Schema;
using System.Text;
using System.Security.Cryptography;
using System.Linq;
using Melsano.Pki.Cades;
using System.Dynamic;
using Melsano.Pki.Util;
using Melsano.Pki.Util.Licensing;
using Melsano.Pki.Stores;

namespace Melsano.Pki.Xml {
	/// <summary>
	/// Classe-base para implementação da assinatura XMLDSig.
	/// </summary>
	public abstract class XmlSigner {

		#region 1. Internal members

		/// <summary>
		/// Lista de avisos resultantes da assinatura.
		/// </summary>
		public List<string> Warnings { get; private set; }

		/// <summary>
		/// Resultados da validação do certificado do assinante.
		/// </summary>
		public ValidationResults ValidationResults { get; private set; }

		/// <summary>
		/// O documento XML.
		/// </summary>
		protected XmlDocument xmlDocument;

		protected NamespaceManager namespaceMan;

		private protected XmlInsertionOptions SignatureElementInsertionOption;
		private protected string SignatureElementLocationXPath;
		private protected bool AlreadyInserted = false;

		private XmlPolicySpec _policy;
		private IXmlPolicyMapper _policyMapper;
		private PKCertificateWithKey _signerCertificateWithKey;
		private PKCertificate _signerCertificate;
		private XmlElement _signatureElement;
		private byte[] _signatureValue;
		private byte[] _toSignHash;
		private SignatureAlgorithm _signatureAlgorithm;
		private DigestAlgorithm _digestAlgorithm;
		private string _signatureElementId;
		private DateTimeOffset? _signatureTime;
		private ITimestampRequester _timestampClient;
		private XmlNamespaceManager _nsm;
		private XmlElement _xadesUnsignedPropertiesElement;
		private CommitmentType _commitmentType;
		private DataObjectFormat _dataObjectFormat;
		private string _tToBeSignedId;
		private bool _useClassicEnveloped;

		private Action<CertificateValidationOptions> _configureCertificateValidation;
		private IEnumerable<PKCertificate> _cachedValidatedCAs;

		private static readonly IEnumerable<XmlTransformation> canonicalizations;

		#endregion

		#region 2. Public members

		static XmlSigner() {
			canonicalizations = new[] {
				XmlTransformation.ExclusiveC14NWithComments,
				XmlTransformation.ExclusiveC14N,
				XmlTransformation.C14NWithComments,
				XmlTransformation.C14N
			};
			InternalUtil.ConfigureCsps();
		}

		/// <summary>
		/// <para xml:space="preserve">
		/// Creates an instance of an abstract subclass of XmlSigner.
		/// </para>
		/// </summary>
		public XmlSigner() {
			LicenseManager.Check(Features.Xml);
			Warnings = new List<string>();
		}

		/// <summary>
		/// <para xml:space="preserve">
		/// Sets the Xml to be signed as an array of bytes.
		/// </para>
		/// </summary>
		/// <exception cref="System.Xml.XmlException">If the Xml is malformed</exception>
		public void SetXml(byte[] xmlDocumentBytes) {
			xmlDocument = XmlUtil.LoadXml(xmlDocumentBytes);
		}

		/// <summary>
		/// <para xml:space="preserve">
		/// Sets the Xml to be signed as a System.Xml.XmlDocument object.
		/// </para>
		/// </summary>
		public void SetXml(XmlDocument xmlDoc) {
			xmlDocument = xmlDoc;
		}

		/// <summary>
		/// <para xml:space="preserve">
		/// Sets the XML Signature policy
		/// </para>
		/// </summary>
		public void SetPolicy(XmlPolicySpec policy) {
			_policy = policy;
		}

		/// <summary>
		/// <para xml:space="preserve">
		/// Sets a policy mapper from which the policy will be chosen based on the
		/// signer's certificate
		/// </para>
		/// </summary>
		public void SetPolicy(IXmlPolicyMapper policyMapper) {
			_policyMapper = policyMapper;
		}

		/// <summary>
		/// <para xml:space="preserve">
		/// Sets the signer's certificate along with its private key.
		/// </para>
		/// </summary>
		public void SetSigningCertificate(PKCertificateWithKey signingCertificate) {
			_signerCertificate = signingCertificate.Certificate;
			_signerCertificateWithKey = signingCertificate;
		}

		/// <summary>
		/// <para xml:space="preserve">
		/// Sets the signer's certificate. Should be used when the signature will be computed through
		/// a call to GenerateToSignHash and SetPrecomputedSignature.
		/// </para>
		/// </summary>
		/// <seealso cref="SetSigningCertificate(PKCertificateWithKey)"/>
		public void SetSigningCertificate(PKCertificate signingCertificate) {
			_signerCertificate = signingCertificate;
		}

		/// <summary>
		/// <para xml:space="preserve">
		/// Sets the signature element's location in the XML, given an XPath expression, the namespace
		/// manager with definition of any prefixes used in the expression,
		/// and an insertion point relative to the node specified in the XPath expression.
		/// </para>
		/// </summary>
		public void SetSignatureElementLocation(string xpath, NamespaceManager namespaceMan, XmlInsertionOptions insertionOption) {
			SignatureElementLocationXPath = xpath;
			SignatureElementInsertionOption = insertionOption;
			this.namespaceMan = namespaceMan;
		}

		/// <summary>
		/// Sets the Id of the signature element.
		/// </summary>
		/// <param name="id">the Id of the signature element. Must be a valid Xml name (<see cref="XmlUtil.XmlNameRegex"/>)</param>
		public void SetSignatureElementId(string id) {
			if(!XmlUtil.XmlNameRegex.IsMatch(id)) {
				throw new System.ArgumentException(Errors.Xml_BadId);
			}

			_signatureElementId = id;
		}

		/// <summary>
		/// Sets the commitment type to be included in the signature attributes.
		/// </summary>
		public void SetCommitmentType(CommitmentType commitmentType) {
			_commitmentType = commitmentType;
		}

		/// <summary>
		/// <para xml:space="preserve">
		/// Sets the description of the data object signed by this signature, to be included in the signature
		/// attributes.
		/// </para>
		/// </summary>
		public void SetDataObjectFormat(string description) {
			if(description == null) {
				return;
			}

			_dataObjectFormat = new DataObjectFormat {
				Description = description
			};
		}

		/// <summary>
		/// Sets the timestamp requester that will be used to obtain timestamps in
		/// case the policy requires such timestamps. If not set, the signer uses the
		/// global timestamp requester (<see cref="PkiUtil.GlobalTimestampRequester"/>) if
		/// it is available.
		/// </summary>
		public void SetTimestampRequester(ITimestampRequester timestampRequester) {
			_timestampClient = timestampRequester;
		}

		/// <summary>
		/// Sets whether or not to use the classic "enveloped" signature transformation. This affects
		/// how enveloped signatures are handled, only.
		/// </summary>
		/// <remarks>
		/// <para xml:space="preserve">
		/// The classic enveloped signature transformation is based on the exclusion of all signature element
		/// nodes from the node-set. The alternative transformation relies on an XPath expression to exclude
		/// the signature element nodes.
		/// </para>
		/// </remarks>
		/// <param name="useClassicEnveloped">true if the classic "enveloped" signature transformation should
		/// be used; false if the transformation based on XPath expressions should be used instead</param>
		public void SetClassicEnvelopedTransformation(bool useClassicEnveloped) {
			_useClassicEnveloped = useClassicEnveloped;
		}

		/// <summary>
		/// <para xml:space="preserve">
		/// Sets a callback for further configuration of the certificate validation profile, such as adding
		/// an accepted custom extension, if any.
		/// </para>
		/// </summary>
		/// <param name="configureCertificateValidation">the callback</param>
		public void SetCertificateValidationConfigurator(Action<CertificateValidationOptions> configureCertificateValidation) {
			_configureCertificateValidation = configureCertificateValidation;
		}

		/// <summary>
		/// <para xml:space="preserve">
		/// Generates the hash to be signed according to the signature policy provided.
		/// </para>
		/// </summary>
		/// <param name="signatureAlgorithm">the signature algorithm to be used</param>
		/// <param name="transferData">data to be transferred/sent to the signer</param>
		/// <returns>a System.Byte[] containing the hash as a pure byte array</returns>
		public byte[] GenerateToSignHash(out SignatureAlgorithm signatureAlgorithm, out byte[] transferData) {
			// The policy and both algorithms are resolved here, so every later step reads the
			// first signature and digest algorithm the policy lists.
			VerifyParameters(false);

			// No private key is available in this path, so the provider is built from the
			// certificate alone and cannot produce a signature value.
			var signedXml = prepareSignature(
				new PkiRSACryptoServiceProvider(_signerCertificate, _signatureAlgorithm.DigestAlgorithm)
			);

			byte[] toSignHash = null;
			// With a certificate-only key, PkiComputeSignature stops by throwing
			// HashSignatureResultNotSet, which carries the hash that would have been signed. That
			// exception is the only way toSignHash gets a value here.
			try {
				signedXml.PkiComputeSignature();
			} catch(HashSignatureResultNotSet ex) {
				toSignHash = ex.ToSignHash;
			}

			if(toSignHash == null) {
				throw new Exception(Errors.Xml_ToSignHashNotFound);
			}

			// Everything needed to rebuild the same SignedInfo in a later call is packed here. If
			// the element id, location, signing time or commitment type differs when the signature
			// is rebuilt, the digest changes and the remote signature will not match.
			var transferDataObj = new XmlSignatureTransferData {
				SigningCertificate = _signerCertificate.EncodedValue,
				SignatureElementId = _signatureElementId,
				SignatureElementLocationXPath = SignatureElementLocationXPath,
				Nsm = namespaceMan,
				SignatureElementInsertionOption = SignatureElementInsertionOption,
				SigningTime = _signatureTime,
				ToSignEntityTransferData = GetToSignEntityTransferData(),
				ToSignHash = toSignHash,
				CommitmentType = _commitmentType,
				DataObjectFormat = _dataObjectFormat,
				UseClassicEnveloped = _useClassicEnveloped
			};
			transferData = transferDataObj.Encode();

			signatureAlgorithm = _signatureAlgorithm;

			return toSignHash;
		}

		protected abstract void AddReferences(SignedXml signedXml, DigestAlgorithm digestAlgorithm, XmlPolicySpec policy);
		protected abstract byte[] GetToSignEntityTransferData();
		protected abstract void SetToSignEntityTransferData(byte[] transferData);

		/// <summary>
		/// <para xml:space="preserve">
		/// Sets the precomputed signature received from the client and the transfer data originated
		/// from <see cref="GenerateToSignHash"/>.
		/// </para>
		/// </summary>
		public void SetPrecomputedSignature(byte[] signature, byte[] transferData) {
			XmlSignatureTransferData transferDataObj;
			try {
				transferDataObj = XmlSignatureTransferData.Decode(transferData);
			} catch(Exception ex) {
				throw new System.ArgumentException(Errors.Xml_BadTransferData, ex);
			}

			// Set _signerCertificate only if it hasn't been set yet (we may have it from SetSigningCertificate)
			if(_signerCertificate == null) {
				_signerCertificate = PKCertificate.Decode(transferDataObj.SigningCertificate);
			}
			// The values below overwrite any set on this instance, so the rebuilt signature
			// matches the one whose hash was sent out.
			_signatureElementId = transferDataObj.SignatureElementId;
			SignatureElementLocationXPath = transferDataObj.SignatureElementLocationXPath;
			namespaceMan = transferDataObj.Nsm;
			SignatureElementInsertionOption = transferDataObj.SignatureElementInsertionOption;
			_signatureTime = transferDataObj.SigningTime;
			_toSignHash = transferDataObj.ToSignHash;
			_commitmentType = transferDataObj.CommitmentType;
			_dataObjectFormat = transferDataObj.DataObjectFormat;

			_signatureValue = signature;
			// Older transfer data may not carry this flag; in that case the locally configured
			// value is kept.
			if(transferDataObj.SupportsUseClassicEnveloped) {
				_useClassicEnveloped = transferDataObj.UseClassicEnveloped;
			}
			SetToSignEntityTransferData(transferDataObj.ToSignEntityTransferData);
		}

		/// <summary>
		/// <para xml:space="preserve">
		/// Computes the XML signature using the provided certificate and signature value.
		/// </para>
		/// </summary>
		/// <exception cref="ValidationException">If the signer's certificate is not valid</exception>
		public void ComputeSignature() {
			// Passing true here also requires either a private key or a precomputed signature.
			VerifyParameters(true);

			PkiRSACryptoServiceProvider key;
			if(_signerCertificateWithKey != null) {
				key = new PkiRSACryptoServiceProvider(_signerCertificateWithKey, _signatureAlgorithm);
			} else {
				// In the two-step path, the provider is given the previously produced hash and its
				// signature value, so PkiComputeSignature returns the stored value instead of
				// signing.
				key = new PkiRSACryptoServiceProvider(_signerCertificate, _signatureAlgorithm.DigestAlgorithm);
				key.AddPrecomputedHashSignature(_toSignHash, _signatureValue);
			}
			var signedXml = prepareSignature(key);

			signedXml.PkiComputeSignature();

			_signatureElement = signedXml.GetXml();
			// GetXml may return nodes from a different document, in which case they are imported
			if(_signatureElement.OwnerDocument != xmlDocument) {
				_signatureElement = (XmlElement)xmlDocument.ImportNode(_signatureElement, true);
			}
			// The signature value element's id is derived from the signature id, so a signature id
			// of "xmldsig-1" gives "xmldsig-1-sigvalue".
			var signatureValueElement = (XmlElement)_signatureElement.SelectSingleNode(String.Format("./{0}", XmlNames.XmlDSig.SignatureValue), _nsm);
			if(!_policy.Generation.OmitSignatureElementIds) {
				signatureValueElement.SetAttribute(XmlNames.Attributes.Id, _signatureElementId + "-sigvalue");
			}

			// The XmlElement reserved to receive unsigned properties will be used later
			// when we go and enrich the signature with timestamps and/or embedded revocation info
			_xadesUnsignedPropertiesElement = XadesQualifyingProperties.CreateUnsignedSignatureProperties(_signatureElement);

			// The signature timestamp is added before certificate validation, so a required
			// timestamp that fails is reported before validation runs.
			addUnsignedPropertiesBeforeValidation();

			var signerCertificateValidationOptions = new CertificateValidationOptions(_policy) {
				ValidationLevels = _policy.ValidationLevels
			};

			// Give the opportunity for further configuration in certificate validation
			if(_configureCertificateValidation != null) {
				_configureCertificateValidation(signerCertificateValidationOptions);
			}
			// Unlike the check in VerifyParameters, this validation keeps issuer signature and
			// revocation checks on. Its results feed the reference and value properties added
			// next.
			ValidationResults = _signerCertificate.Validate(signerCertificateValidationOptions);
			if(!ValidationResults.IsValid) {
				throw new ValidationException(ValidationResults);
			}

			// These properties read ValidationResults, so they must come after the Validate call
			// above.
			addUnsignedPropertiesAfterValidation();

			// The unsigned properties container is attached only when at least one property was
			// actually produced, so no empty element is written.
			if(_xadesUnsignedPropertiesElement.ChildNodes.Count > 0) {
				var unsignedPropertisElement = XadesQualifyingProperties.AddUnsignedProperties(
					XadesQualifyingProperties.GetQualifyingPropertiesElement(_signatureElement, _signatureElementId, _nsm)
				);
				unsignedPropertisElement.AppendChild(_xadesUnsignedPropertiesElement);
			}
			// Archive timestamps cover the properties added above, so they must be added last.
			addArchivePropertiesAfterValidation(signedXml);
		}

		/// <summary>
		/// Gets the signature element.
		/// </summary>
		public XmlElement GetSignatureElement() {
			if(_signatureElement == null) {
				throw new System.InvalidOperationException(Errors.Sig_NoSignature);
			}
			return _signatureElement;
		}

		/// <summary>
		/// Gets the resulting signed XML document as a byte array. This can only be called after
		/// <see cref="ComputeSignature"/>.
		/// </summary>
		public byte[] GetSignedXml() {
			if(_signatureElement == null) {
				throw new System.InvalidOperationException(Errors.ComputeSignatureNotCalled);
			}

			// Repeated calls are harmless because InsertSignatureElement returns early after the
			// first insertion.
			InsertSignatureElement();
			return XmlUtil.EncodeXml(xmlDocument);
		}

		/// <summary>
		/// Inserts the signature element in the XML, unless it was already inserted. Called by <see cref="GetSignedXml"/>.
		/// This method can be useful if you need to compute the signature in one step and then insert the signature
		/// later.
		/// </summary>
		public virtual void InsertSignatureElement() {
			if(AlreadyInserted) {
				return;
			}

			InsertSignatureElement(_signatureElement, SignatureElementLocationXPath, SignatureElementInsertionOption);
			AlreadyInserted = true;
		}

		protected virtual void InsertSignatureElement(XmlElement signatureElement, string xpath, XmlInsertionOptions insertionOption) {
			// If the document has no root element, the signature becomes the root.
			if(xmlDocument.DocumentElement == null) {
				xmlDocument.AppendChild(signatureElement);
				return;
			}

			// With no XPath given, the signature is appended as the last child of the root
			// element.
			if(xpath == null) {
				xpath = ".";
				insertionOption = XmlInsertionOptions.AppendChild;
			}
			var nsm = XmlUtil.CreateNamespaceManager(xmlDocument);
			// Prefixes from the caller's namespace manager are added on top of those declared in
			// the document, so the XPath can use them.
			if(namespaceMan != null && namespaceMan.Namespaces.ListAny()) {
				namespaceMan.Namespaces.ForEach(delegate(Namespace ns) {
					nsm.AddNamespace(ns.Prefix, ns.Uri);
				});
			}
			// The XPath is evaluated relative to the root element, so "." means the root itself.
			XmlNode parent = xmlDocument.DocumentElement.SelectSingleNode(xpath, nsm);
			if(parent == null) {
				throw new System.Exception(Errors.Xml_CouldntFindElementWithXPath + xpath);
			} else {
				switch(insertionOption) {
					case XmlInsertionOptions.AppendChild:
					parent.AppendChild(signatureElement);
					break;
					case XmlInsertionOptions.PrependChild:
					parent.PrependChild(signatureElement);
					break;
					case XmlInsertionOptions.AppendSibling:
					// Sibling insertion adds the signature as the first or last child of the
					// target's parent, not directly next to the target.
					parent.ParentNode.AppendChild(signatureElement);
					break;
					case XmlInsertionOptions.PrependSibling:
					parent.ParentNode.PrependChild(signatureElement);
					break;
				}
			}
		}

		#endregion

		#region 3. Private/Protected methods

		private protected abstract XmlSignedEntityTypes GetToBeSignedEntityType();

		protected void FulfillTransformations(Reference reference) {
			bool isEnveloped = false;

			// If the XML to be signed is a full XML or a node, insert an enveloped signature transformation
			// as the first transformation
			if(
				(GetToBeSignedEntityType() == XmlSignedEntityTypes.FullXml) ||
				(GetToBeSignedEntityType() == XmlSignedEntityTypes.XmlElement && (SignatureElementLocationXPath == null || SignatureElementLocationXPath == ".") && SignatureElementInsertionOption == XmlInsertionOptions.AppendChild) ||
				(GetToBeSignedEntityType() == XmlSignedEntityTypes.XmlElement && (SignatureElementLocationXPath == null || SignatureElementLocationXPath == ".") && SignatureElementInsertionOption == XmlInsertionOptions.PrependChild)
			) {
				if(!_policy.Generation.XmlTransformations.Contains(XmlTransformation.EnvelopedSignature)) {
					// This inserts into the policy's own list, so the change stays on the policy
					// object for later calls.
					_policy.Generation.XmlTransformations.Insert(0, XmlTransformation.EnvelopedSignature);
				}
				isEnveloped = true;
			}

			var transformations = new List<XmlTransformation>(_policy.Generation.XmlTransformations);

			// If not using the classic transformation and if the policy doesn't already have
			// an xpath transformation, add one to exclude the signatures
			if(isEnveloped && !_useClassicEnveloped) {
				// The XPath-based exclusion is added only when the policy does not already contain
				// an XPath transformation.
				if(!transformations.Any(t => t.GetType() == typeof(XPathXmlTransformation))) {
					transformations.Add(XmlTransformation.CreateXPathTransformation());
				}
			}

			// Any transformations that we must re-order?
			foreach(var t in canonicalizations) {
				if(transformations.Contains(t)) {
					transformations.Remove(t);
					transformations.Add(t);
				}
			}

			if(_dataObjectFormat != null) {
				// The reference id lets the DataObjectFormat property point to this reference, as
				// "<sigId>-data".
				_tToBeSignedId = _signatureElementId + "-data";
				reference.Id = _tToBeSignedId;
			}

			transformations.ForEach(t => {
				reference.AddTransform(t.GetTransform());
			});
		}

		private ExtendedSignedXml prepareSignature(PkiRSACryptoServiceProvider key) {
			// A missing document is replaced by an empty one that preserves whitespace.
			if(xmlDocument == null) {
				xmlDocument = new XmlDocument();
				xmlDocument.PreserveWhitespace = true;
			}

			// Remove attributes that may make the signature fail
			XmlUtil.RemovePotentialFailureAttributes(xmlDocument.DocumentElement);

			// Discard comments
			XmlUtil.DiscardComments(xmlDocument);

			_nsm = XmlUtil.CreateNamespaceManager(xmlDocument);

			var signedXml = new ExtendedSignedXml(xmlDocument);
			signedXml.SigningKey = key;

			// Without an explicit id, a random one is generated. It is then kept, and reused by
			// the two-step transfer data.
			_signatureElementId = _signatureElementId ?? "xmldsig-" + Guid.NewGuid();

			if(!_policy.Generation.OmitSignatureElementIds) {
				signedXml.Signature.Id = _signatureElementId;
			}

			// The signing time is fixed on first use, so the second step reuses the time sent in
			// the transfer data.
			if(_signatureTime == null) {
				_signatureTime = PkiTimeProvider.Now;
			}

			signedXml.SignedInfo.SignatureMethod = _signatureAlgorithm.XmlUri;

			// Add canonicalization method
			signedXml.SignedInfo.CanonicalizationMethod = (
				(_policy.Generation.XmlTransformations?.FirstOrDefault(t => canonicalizations.Contains(t)))
				?? XmlTransformation.ExclusiveC14N
			).Uri;

			AddReferences(signedXml, _digestAlgorithm, _policy);

			// Add key information if needed
			if((_policy.Generation.X509DataCertificates != InclusionLevel.None && _policy.Generation.IncludeSigningCertificateProperty != InclusionLevel.None && _policy.Generation.IncludeSigningCertificateProperty != InclusionLevel.CertificateAuthoritiesOnly) || _policy.Generation.X509DataCertificates == InclusionLevel.WholeChain || _policy.Generation.X509DataCertificates == InclusionLevel.CertificateAuthoritiesOnly) {
				// The chain is filled only when certificates may be embedded, so the issuer loop
				// below can walk Issuer links.
				_signerCertificate.TryFillChain(_policy.GetCertificateStore());
			}
			KeyInfo keyInfo = null;
			bool keyInfoAdded = false;
			if(_policy.Generation.IncludeKeyValue) {
				keyInfo = new KeyInfo();
				keyInfo.AddClause(new RSAKeyValue(key));
				keyInfoAdded = true;
			}
			var x509Data = new KeyInfoX509Data();
			bool x509DataFilled = false;
			if((_policy.Generation.X509DataFields & X509DataFields.X509IssuerSerial) == X509DataFields.X509IssuerSerial) {
				x509Data.AddIssuerSerial(_signerCertificate.IssuerName.ToString(true), _signerCertificate.SerialNumber.ToString());
				x509DataFilled = true;
			}
			if((_policy.Generation.X509DataFields & X509DataFields.X509SubjectName) == X509DataFields.X509SubjectName) {
				x509Data.AddSubjectName(_signerCertificate.SubjectName.ToString(true));
				x509DataFilled = true;
			}
			if((_policy.Generation.X509DataFields & X509DataFields.X509Ski) == X509DataFields.X509Ski) {
				if(_signerCertificate.SubjectKeyIdentifier != null) {
					x509Data.AddSubjectKeyId(_signerCertificate.SubjectKeyIdentifier);
					x509DataFilled = true;
				}
			}
			if(_policy.Generation.X509DataCertificates == InclusionLevel.SigningCertificateOnly || _policy.Generation.X509DataCertificates == InclusionLevel.WholeChain) {
				x509Data.AddCertificate(new System.Security.Cryptography.X509Certificates.X509Certificate(_signerCertificate.EncodedValue));
				x509DataFilled = true;
			}
			if(_policy.Generation.X509DataCertificates == InclusionLevel.WholeChain || _policy.Generation.X509DataCertificates == InclusionLevel.CertificateAuthoritiesOnly) {
				var cert = _signerCertificate.Issuer;
				// This walks up the issuer links until one is missing, adding each CA certificate
				// in turn.
				while(cert != null) {
					x509Data.AddCertificate(new System.Security.Cryptography.X509Certificates.X509Certificate(cert.EncodedValue));
					x509DataFilled = true;
					cert = cert.Issuer;
				}
			}
			if(x509DataFilled) {
				if(keyInfo == null) {
					keyInfo = new KeyInfo();
				}
				keyInfo.AddClause(x509Data);
				keyInfoAdded = true;
			}
			if(keyInfoAdded) {
				signedXml.KeyInfo = keyInfo;
			}

			XmlElement qualifyingPropertiesElement = null;
			DataObject dataObject = null;
			if(_policy.HasQualifyingProperties()) {
				LicenseManager.Check(Features.Xades);

				dataObject = new DataObject();

				// Start building XAdES qualifying properties
				qualifyingPropertiesElement = XadesQualifyingProperties.Create(xmlDocument, _signatureElementId);
			}

			// This block uses qualifyingPropertiesElement, which is set only when the policy has
			// qualifying properties. The two checks must agree.
			if(_policy.Generation.IncludeSigningCertificateProperty != InclusionLevel.None || _policy.Generation.IncludeSigningTimeProperty) {
				var signedPropertiesId = _signatureElementId + XadesReferenceTypes.cSignedProperties;
				var signedPropertiesElement = XadesQualifyingProperties.AddSignedProperties(qualifyingPropertiesElement, signedPropertiesId);
				var signedSignaturePropertiesElement = XadesQualifyingProperties.AddSignedSignatureProperties(signedPropertiesElement);

				// Add XAdES properties if needed
				if(_policy.Generation.IncludeSigningTimeProperty) {
					XadesQualifyingProperties.AddSigningTime(signedSignaturePropertiesElement, _signatureTime);
				}
				if(_policy.Generation.IncludeSigningCertificateProperty != InclusionLevel.None) {
					XadesQualifyingProperties.AddSigningCertificate(signedSignaturePropertiesElement, _signerCertificate, _policy.Generation.IncludeSigningCertificateProperty, _digestAlgorithm);
				}
				if(_policy.Generation.IncludeSignaturePolicyIdentifierProperty) {
					XadesQualifyingProperties.AddSignaturePolicyIdentifier(signedSignaturePropertiesElement, _policy.PolicyId);
				}
				if(_dataObjectFormat != null || _commitmentType != null) {
					var signedDataObjectPropertiesElement = XadesQualifyingProperties.AddSignedDataObjectProperties(signedPropertiesElement);

					if(_dataObjectFormat != null) {
						XadesQualifyingProperties.AddDataObjectFormat(signedDataObjectPropertiesElement, _dataObjectFormat.Description, _tToBeSignedId);
					}
					if(_commitmentType != null) {
						XadesQualifyingProperties.AddCommitmentType(signedDataObjectPropertiesElement, _commitmentType);
					}
				}

				// Create a reference to the SignedProperties element, as specified by XAdES
				Reference qualifyingPropertiesReference = new Reference();
				// The reference points to the SignedProperties element by id and uses Exclusive
				// C14N, so those properties are covered by the signature digest.
				qualifyingPropertiesReference.Uri = XadesReferenceTypes.cSignedPropertiesRefUri + signedPropertiesId;
				qualifyingPropertiesReference.DigestMethod = _digestAlgorithm.XmlUri;
				qualifyingPropertiesReference.Type = XadesReferenceTypes.cSignedPropertiesRefType;
				qualifyingPropertiesReference.AddTransform(XmlTransformation.ExclusiveC14N.GetTransform());
				signedXml.AddReference(qualifyingPropertiesReference);
			}

			if(qualifyingPropertiesElement != null) {
				dataObject.Data = qualifyingPropertiesElement.SelectNodes(".");
				signedXml.AddObject(dataObject);
			}

			return signedXml;
		}

		public void VerifySignerParameters(bool computingSignature = false) {
			VerifyParameters(computingSignature);
		}


		protected virtual void VerifyParameters(bool computeSignature) {

			LicenseManager.Check(Features.Xml);

			if(_signerCertificate == null) {
				// Signing certificate must be available at this point
				throw new System.InvalidOperationException(Errors.Xml_NoSigningCertificate);
			}

			if(_policy == null && _policyMapper == null) {
				throw new System.InvalidOperationException(Errors.Xml_NoPolicy);
			}

			if(_policy == null) {
				_policy = _policyMapper.GetPolicy(_signerCertificate);
			}

			// Check the policy's integrity
			_policy.CheckIntegrity();

			_signatureAlgorithm = _policy.SignatureAlgorithms.First();
			_digestAlgorithm = _policy.DigestAlgorithms.First();

			// Compute signature requirements
			if(computeSignature) {

				if(_signatureValue == null && _signerCertificateWithKey == null) {
					// Either the private key or a precomputed signature must be available
					throw new System.InvalidOperationException(Errors.ComputeSignatureHashNotAvailable);
				}
			}

			// Side-effectual requirements
			if(_timestampClient == null) {
				_timestampClient = PkiUtil.GlobalTimestampRequester;
			}

			// A missing timestamp client only matters when actually computing the signature; in
			// that case a Must level is an error and a Should level is a warning.
			bool mustHaveTimestampClient = computeSignature;
			if(_timestampClient == null && mustHaveTimestampClient) {
				// Depending on the policy, timestamps may be required
				if(_policy.Generation.SignatureTimestamp == GenerationRequirementLevels.Must) {
					throw new System.InvalidOperationException(Errors.Xml_SignatureTimestampNeeded);
				}
				if(_policy.Generation.SignatureTimestamp == GenerationRequirementLevels.Should) {
					Warnings.Add(Language.GetString(CadesMessageKeys.CantAddSignatureTs));
				}
			}

			// This is an early, cheaper check of the certificate. The full validation runs in
			// ComputeSignature.
			var signerCertificateValidationOptions = new CertificateValidationOptions(_policy) {
				// Issuer signatures and revocation status are checked later, when the signature is computed
				ValidateIssuerSignature = false,
				ValidateRevocationStatus = false,
				ValidationLevels = _policy.ValidationLevels
			};

			// Give the opportunity for further configuration in certificate validation
			if(_configureCertificateValidation != null) {
				_configureCertificateValidation(signerCertificateValidationOptions);
			}

			ValidationResults = _signerCertificate.Validate(signerCertificateValidationOptions);
			if(!ValidationResults.IsValid) {
				throw new ValidationException(ValidationResults);
			}
		}

		private void addUnsignedProperty(string name, bool insert, Func<XmlElement> f) {
			if(insert) {
				// A true flag is treated as Must, so a failure there is an error.
				addUnsignedProperty(name, GenerationRequirementLevels.Must, f);
			}
		}

		private void addUnsignedProperty(string name, GenerationRequirementLevels requirementLevel, Func<XmlElement> f) {
			if(requirementLevel == GenerationRequirementLevels.NoNeed) {
				return;
			}

			try {
				f();
			} catch(Exception ex) {
				// Timestamp failures are rethrown unchanged. Other failures at the Must level are
				// wrapped with the property name, and lower levels only add a warning.
				if(requirementLevel == GenerationRequirementLevels.Must) {
					if(ex is TimestampException) {
						throw;
					}
					throw new Exception(String.Format(Errors.Cades_AttributeGenerationWasRequired, name), ex);
				}

				Logger.Warning("Excluding '{0}' because the policy doesn't require its inclusion.", name);
				Warnings.Add(Language.GetString(CadesMessageKeys.CouldNotAddUAttr, name));
			}
		}

		private void addUnsignedPropertiesBeforeValidation() {
			// This "property" isn't signed, so we add it right now (before validation) just to ensure
			// it will satisfy the policy generation requirements
			addUnsignedProperty("AdES Timestamp Attribute", _policy.Generation.SignatureTimestamp, addSignatureTimestampAttribute);
		}

		private void addUnsignedPropertiesAfterValidation() {
			addUnsignedProperty("Complete Certificate Refs Attribute",         _policy.Generation.IncludeCompleteCertificateReferences, addCompleteCertificateReferencesAttribute);
			addUnsignedProperty("Complete Revocation Refs Attribute",          _policy.Generation.IncludeCompleteRevocationReferences,   addCompleteRevocationReferencesAttribute);
			addUnsignedProperty("Certificate Values Attribute",                _policy.Generation.IncludeCertificateValues,              addCertificateValuesAttribute);
			addUnsignedProperty("Revocation Values Attribute",                 _policy.Generation.IncludeRevocationValues,               addRevocationValuesAttribute);
		}

		private void addArchivePropertiesAfterValidation(ExtendedSignedXml signedXml) {
			// The timestamps must be the last "properties" to be added, since all others will be within
			// their context/imprint
			addUnsignedProperty("AdES SigAndRefs Timestamp Attribute", _policy.Generation.SigAndRefsTimestamp, () => addSigAndRefsTimestampAttribute(signedXml));
			addUnsignedProperty("AdES Archive Timestamp Attribute", _policy.Generation.ArchiveTimestamp, () => addArchiveTimestampAttribute(signedXml));
		}

		private CadesTimestamp getCommonTimestampAttribute(byte[] toTimestampHash, CadesPolicySpec cadesPolicy) {
			// The canonical bytes are hashed with the policy digest algorithm, and only the digest
			// is sent to the timestamp service.
			var digest = new DigestAlgorithmAndValue(_digestAlgorithm, _digestAlgorithm.ComputeHash(toTimestampHash));
			var timestamp = _timestampClient.GetTimestamp(digest);

			if(cadesPolicy != null) {
				// Can we do a --ES_X_L-- timestamp?
				if(cadesPolicy.AttributeGeneration.IncludeCompleteCertificateReferences ||
					cadesPolicy.AttributeGeneration.IncludeCompleteRevocationReferences ||
					cadesPolicy.AttributeGeneration.IncludeCertificateValues ||
					cadesPolicy.AttributeGeneration.IncludeRevocationValues) {

					try {
						var editor = CadesSignatureEditor.Open(timestamp);
						editor.AdjustReferencesAndValues(timestamp.Signers.First(), cadesPolicy);
						timestamp = (editor.GetSignature() as CadesTimestamp) ?? timestamp;
					} catch(Exception ex) {
						throw new TimestampException(Errors.Cades_CouldNotBuildALevelTimestamp, ex);
					}
				}
			}
			return timestamp;
		}

		private XmlElement addArchiveTimestampAttribute(ExtendedSignedXml signedXml) {
			var transformation = XmlTransformation.ExclusiveC14N;
			var envelopeBytes = XadesQualifyingProperties.EncodeArchiveTimestampMessageImprint(
				_signatureElement,
				signedXml,
				transformation,
				_nsm,
				null
			);

			var timestamp = getCommonTimestampAttribute(envelopeBytes, _policy.ArchiveTimestampPolicy);

			return XadesQualifyingProperties.AddArchiveTimestampProperty(
				_xadesUnsignedPropertiesElement,
				timestamp,
				transformation
			);
		}

		private XmlElement addSigAndRefsTimestampAttribute(ExtendedSignedXml signedXml) {
			var transformation = XmlTransformation.ExclusiveC14N;
			var envelopeBytes = XadesQualifyingProperties.EncodeSigAndRefsTimestampMessageImprint(
				_signatureElement,
				transformation,
				_nsm
			);

			var timestamp = getCommonTimestampAttribute(envelopeBytes, _policy.SigAndRefsTimestampPolicy);

			return XadesQualifyingProperties.AddSigAndRefsTimestampProperty(
				_xadesUnsignedPropertiesElement,
				timestamp,
				transformation
			);
		}

		private XmlElement addSignatureTimestampAttribute() {
			var transformation = XmlTransformation.ExclusiveC14N;
			var envelopeBytes = XadesQualifyingProperties.EncodeSignatureTimestampMessageImprint(
				_signatureElement,
				transformation,
				_nsm
			);

			var timestamp = getCommonTimestampAttribute(envelopeBytes, _policy.SignatureTimestampPolicy);

			return XadesQualifyingProperties.AddSignatureTimestampProperty(
				_xadesUnsignedPropertiesElement,
				timestamp,
				transformation
			);
		}

		private XmlElement addCertificateValuesAttribute() {
			if(ValidationResults != null) {
				return XadesQualifyingProperties.AddCertificateValues(_xadesUnsignedPropertiesElement, getValidatedCAs());
			}
			return null;
		}

		private XmlElement addCompleteCertificateReferencesAttribute() {
			if(ValidationResults != null) {
				return XadesQualifyingProperties.AddCompleteCertificateRefs(_xadesUnsignedPropertiesElement, getValidatedCAs(), _digestAlgorithm);
			}
			return null;
		}

		private XmlElement addRevocationValuesAttribute() {
			if(ValidationResults == null) {
				return null;
			}
			return XadesQualifyingProperties.AddRevocationValues(_xadesUnsignedPropertiesElement, ValidationResults.GetAllUsedRevocationValues());
		}

		private XmlElement addCompleteRevocationReferencesAttribute() {
			if(ValidationResults == null) {
				return null;
			}
			return XadesQualifyingProperties.AddCompleteRevocationRefs(_xadesUnsignedPropertiesElement, ValidationResults.GetAllUsedRevocationValues(), _digestAlgorithm);
		}

		private IEnumerable<PKCertificate> getValidatedCAs() {
			if(ValidationResults == null) {
				return new List<PKCertificate>();
			}
			if(_cachedValidatedCAs == null) {
				// The signer's own certificate is excluded, so only CA certificates are listed.
				// The result is cached for the reference and value properties.
				_cachedValidatedCAs = (
				  ValidationResults.GetValidatedCertificates().FindAll(r => !r.Equals(_signerCertificate)).
				  ConvertAll(cert => cert as PKCertificate));
			}
			return _cachedValidatedCAs;
		}

		#endregion
	}
}
