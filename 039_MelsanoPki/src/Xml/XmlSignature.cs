/*
 * Loads an existing XML-DSig or XAdES signature element and validates it against a policy. The
 * constructor parses the Signature element once: it finds SignedInfo, the QualifyingProperties
 * whose Target points at the signature's Id, the embedded certificates, the signature value and
 * method, and the one Reference without a Type, whose Uri decides whether the signature covers the
 * whole document, an element by Id, or a detached resource. Every public Validate overload ends in
 * the private validate, which first rebuilds the references so detached content can be digested.
 * It then runs the schema, core cryptographic, signing-certificate, signed-property and
 * unsigned-property checks, and finally the timestamp layers and certificate-chain validation.
 * Each step returns its own ValidationResults, and they are merged into one result. The instance
 * also acts as a certificate store over the certificates found inside the signature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Numerics;
using System.Xml;
using System.Xml.Schema;
using System.Security.Cryptography;
using System.IO;
using System.Net;
using Melsano.Pki.Stores;
using System.Security.Cryptography.Xml;
using Melsano.Pki.Cades;
using System.Xml.Resolvers;
using Melsano.Pki.Util.Licensing;

namespace Melsano.Pki.Xml {

	/// <summary>
	/// Represents an XAdES-BES signature.
	/// </summary>
	public partial class XmlSignature : ICertificateStore {

		/// <summary>
		/// These URIs are only keys in the preloaded resolver built by the static constructor; the
		/// schema text itself comes from embedded resources.
		/// </summary>
		private static readonly Uri XMLDSIGSCHEMAURI = new Uri("http://ns.xades-schemas.example/Schemas/XAdES/xmldsig-core-schema.xsd");

		private static readonly Uri XADES132SCHEMAURI = new Uri("http://ns.xades-schemas.example/Schemas/XAdES/XAdES.xsd");

		private static readonly Uri XADES141SCHEMAURI = new Uri("http://ns.xades-schemas.example/Schemas/XAdES/XAdESv141.xsd");

		/// <summary>
		/// Built and compiled once per process in the static constructor, then shared by every
		/// validateSchema call.
		/// </summary>
		private static XmlSchemaSet XMLSIGNATURE_SCHEMA;

		/// <summary>
		/// Runs once before the type is first used. A failure here, such as an embedded schema that
		/// does not compile, surfaces as a type initialization exception on first use of
		/// XmlSignature.
		/// </summary>
		static XmlSignature() {
            InternalUtil.ConfigureCsps();
            // Pairs each schema URI with the bytes of its embedded resource, so the resolver can
            // answer any request for that URI from memory.
            var schemaFileNameToContentList = new Tuple<Uri, byte[]>[] {
                Tuple.Create(XMLDSIGSCHEMAURI, Resources.xmldsig_core_schema),
                Tuple.Create(XADES132SCHEMAURI, Resources.XAdES),
                Tuple.Create(XADES141SCHEMAURI, Resources.XAdESv141)
            };

            // The preloaded resolver serves the registered URIs from memory, so loading the
            // schemas does not depend on fetching those locations.
            var resolver = new XmlPreloadedResolver();
            foreach (var fileNameToContent in schemaFileNameToContentList) {
                resolver.Add(fileNameToContent.Item1, fileNameToContent.Item2);
            }

            // The resolver must be assigned before Add, because Add loads the schema at the given
            // location through XmlResolver, and any imports or includes are resolved through it as
            // well.
            XMLSIGNATURE_SCHEMA = new XmlSchemaSet { XmlResolver = resolver };
            XMLSIGNATURE_SCHEMA.Add("http://www.w3.org/2000/09/xmldsig#", XADES141SCHEMAURI.AbsoluteUri);
			// Compile resolves all schema references now, so errors in the embedded schemas appear
			// at type initialization rather than during a later validation.
			XMLSIGNATURE_SCHEMA.Compile();
		}



		/// <summary>
		/// Loaded from the signature element in the constructor. processReferences later replaces
		/// the references in its SignedInfo before core validation runs.
		/// </summary>
		private readonly ExtendedSignedXml _signedXml;
		private readonly XmlElement _signatureElement;
		/// <summary>
		/// Null when the signature has no Id, no matching QualifyingProperties, or no
		/// UnsignedSignatureProperties. The unsigned-property readers return empty collections in
		/// that case.
		/// </summary>
		private readonly XmlElement _unsignedSignaturePropertiesElement;
		/// <summary>
		/// Value of the signature's Id attribute, or null. Without it, QualifyingProperties is
		/// never looked up, so all XAdES property elements stay null.
		/// </summary>
		private readonly string _signatureElementId;

		private LazyLoadedValue _signingTime = new LazyLoadedValue();
		private LazyLoadedValue _signingCertificateRefs = new LazyLoadedValue();
		private LazyLoadedValue _policyIdentifier = new LazyLoadedValue();
		private LazyLoadedValue _certificateValues = new LazyLoadedValue();
		private LazyLoadedValue _revocationValues = new LazyLoadedValue();
		private LazyLoadedValue _completeCertificateRefs = new LazyLoadedValue();
		private LazyLoadedValue _completeRevocationRefs = new LazyLoadedValue();
		private LazyLoadedValue _signatureTimestamps = new LazyLoadedValue();
		private LazyLoadedValue _sigAndRefsTimestamps = new LazyLoadedValue();
		private LazyLoadedValue _archiveTimestamps = new LazyLoadedValue();
		private LazyLoadedValue _commitmentType = new LazyLoadedValue();
		private LazyLoadedValue _dataObjectFormat = new LazyLoadedValue();

		/// <summary>
		/// Set by the constructor from the Uri of the untyped Reference: absent gives
		/// DetachedResource, empty gives FullXml, "#id" gives XmlElement, and anything else gives
		/// DetachedResource.
		/// </summary>
		private XmlSignedEntityTypes _signedEntityType;
		private XmlElement _signedElementField;
		private string _signedDetachedResourceUri;
		/// <summary>
		/// When set, it takes precedence over the resolver for detached references, and it is the
		/// only source of content for a Reference with no Uri.
		/// </summary>
		private byte[] _signedDetachedResourceContent;
		private PKCertificate _signingCertificate;
		private byte[] _signatureValue;
		private SignatureAlgorithm _signatureAlgorithm;

		private XmlDocument _document;

		/// <summary>
		/// Assigned at the start of every validate call, even when null, so a resolver from an
		/// earlier call is not reused. It is read only by processReferences.
		/// </summary>
		private Func<string, byte[]> _detachedResourceResolver;

		// XmlElements
		private XmlElement _signedInfoElement;
		private XmlElement _signedPropertiesElement; // optional
		private XmlElement _signedSignaturePropertiesElement; // optional
		private XmlElement _signedDataObjectPropertiesElement; // optional
		/// <summary>
		/// The single Reference in SignedInfo that has no Type attribute or an empty one; the
		/// constructor requires exactly one.
		/// </summary>
		private XmlElement _referenceElement;
		/// <summary>
		/// The Reference whose Type is the XAdES SignedProperties URI; at most one is allowed, and
		/// it is null for plain XML-DSig signatures.
		/// </summary>
		private XmlElement _signedPropertiesReferenceElement; // optional



		/// <summary>
		/// Built from the owner document and passed to every XPath query, so the prefixes in the
		/// XmlNames query strings resolve to their namespaces.
		/// </summary>
		private XmlNamespaceManager _namespaceManager;

		/// <summary>
		/// Distinct certificates from CertificateValues and from X509Certificate elements, in that
		/// order. Duplicates are dropped by Contains.
		/// </summary>
		private List<PKCertificate> _certificates;
		/// <summary>
		/// Wraps _certificates to answer the ICertificateStore lookups implemented at the end of
		/// the class.
		/// </summary>
		private MemoryCertificateStore _certificateStore;
		/// <summary>
		/// Snapshot of the original references taken at construction. processReferences always
		/// rebuilds from this list, so a second validate call starts from the original references,
		/// not from the stream-backed ones it added earlier.
		/// </summary>
		private List<System.Security.Cryptography.Xml.Reference> _signedReferences;



		/// <summary>
		/// Internal accessors that let collaborating classes work on the same loaded SignedXml and
		/// elements.
		/// </summary>
		internal ExtendedSignedXml SignedXml {
			get { return _signedXml; }
		}

		internal XmlElement SignatureElement {
			get { return _signatureElement; }
		}

		internal XmlElement UnsignedSignaturePropertiesElement {
			get { return _unsignedSignaturePropertiesElement; }
		}

		public string SignatureElementId {
			get { return _signatureElementId; }
		}

		/// <summary>
		/// Gets or sets the type of the signed entity. This property is set by the
		/// XmlSignature constructor. A custom resource resolver should be provided
		/// in order to compute digests of detached resources.
		/// </summary>
		public XmlSignedEntityTypes SignedEntityType {
			get { return _signedEntityType; }
		    set { _signedEntityType = value; }
		}

		/// <summary>
		/// Gets the signed XML element. Only reliable (see note) if the XmlSignatureProcessingRules
		/// used to perform the validation setted OnlyAllowSignaturesOverSafeCanonicalizedXmlElements
		/// to true. If this parameter was set to false or if this XmlSignature was created by the
		/// constructor, SignedElement may or may not return the correct XmlElement, depending on
		/// how the signed data was tampered (see "XML Signature Wrapping Vulnerability Countermeasures").
		/// </summary>
        public XmlElement SignedElement {
			get { return _signedElementField; }
            private set
            {
                _signedElementField = value;
            }
		}

		/// <summary>
		/// Gets or sets the detached resource URI (see note above regarding signed XML elements).
		/// For detached XML signatures that use Type="http://uri.etsi.org/01903#SignedProperties",
		/// the SignedDetachedResourceUri and SignedDetachedResourceContent are set automatically.
		/// A custom resource resolver should be provided in order to compute digests of detached resources.
		/// </summary>
		public string SignedDetachedResourceUri {
			get { return _signedDetachedResourceUri; }
		    set { _signedDetachedResourceUri = value; }
		}

		/// <summary>
		/// Gets or sets the signed detached resource content.
		/// </summary>
		public byte[] SignedDetachedResourceContent {
			get { return _signedDetachedResourceContent; }
		    set { _signedDetachedResourceContent = value; }
		}

		/// <summary>
		/// Gets or sets the signing certificate. This property is not examined when
		/// performing the signature validation, the actual signing certificate used
		/// is the one from the validation result itself.
		/// </summary>
		public PKCertificate SigningCertificate {
			get { return _signingCertificate; }
		    set { _signingCertificate = value; }
		}

		/// <summary>
		/// Gets the signature value.
		/// </summary>
		public byte[] SignatureValue {
			// Raw bytes decoded from the base64 text of the SignatureValue element; there is no
			// setter, so the value is fixed at construction.
			get { return _signatureValue; }
		}

		/// <summary>
		/// Gets or sets the value for the signature algorithm.
		/// </summary>
		public SignatureAlgorithm SignatureAlgorithm {
			get { return _signatureAlgorithm; }
		    set { _signatureAlgorithm = value; }
		}

		/// <summary>
		/// Readers of signed properties return null when SignedSignatureProperties is absent, so
		/// callers can tell "property missing" apart from a parsed value.
		/// </summary>
		private DateTimeOffset? getSigningTime() {
			if (_signedSignaturePropertiesElement == null)
				return null;
			return XadesQualifyingProperties.GetSigningTime(_signedSignaturePropertiesElement, _namespaceManager);
		}

		private List<CertificateReference> getSigningCertificateReferences() {
			if (_signedSignaturePropertiesElement == null)
				return null;
			return XadesQualifyingProperties.GetSigningCertificateReferences(_signedSignaturePropertiesElement, _namespaceManager);
		}

		private XmlPolicyIdentifier getPolicyIdentifier() {
			if (_signedSignaturePropertiesElement == null)
				return null;
			return XadesQualifyingProperties.GetSignaturePolicyIdentifier(_signedSignaturePropertiesElement, _namespaceManager);
		}

		/// <summary>
		/// Readers of unsigned properties return empty collections, not null, when
		/// UnsignedSignatureProperties is absent. The presence checks and timestamp loops can then
		/// call ListAny, Count or foreach without null guards.
		/// </summary>
		private List<PKCertificate> getCertificatesValues() {
			if (UnsignedSignaturePropertiesElement == null)
				return new List<PKCertificate>();
			return XadesQualifyingProperties.GetCertificateValues(UnsignedSignaturePropertiesElement, _namespaceManager);
		}

		private RevocationValues getRevocationValues() {
			if (UnsignedSignaturePropertiesElement == null)
				return new RevocationValues();
			return XadesQualifyingProperties.GetRevocationValues(UnsignedSignaturePropertiesElement, _namespaceManager);
		}

		private List<CertificateReference> getCompleteCertificateRefs() {
			if (UnsignedSignaturePropertiesElement == null)
				return new List<CertificateReference>();
			return XadesQualifyingProperties.GetCompleteCertificateReferences(UnsignedSignaturePropertiesElement, _namespaceManager);
		}

		private CompleteRevocationReferences getCompleteRevocationRefs() {
			if (UnsignedSignaturePropertiesElement == null)
				return new CompleteRevocationReferences();
			return XadesQualifyingProperties.GetRevocationReferences(UnsignedSignaturePropertiesElement, _namespaceManager);
		}

		private List<XadesTimestamp> getSignatureTimestamps() {
			if (UnsignedSignaturePropertiesElement == null)
				return new List<XadesTimestamp>();
			return XadesQualifyingProperties.GetSignatureTimestamps(UnsignedSignaturePropertiesElement, _namespaceManager);
		}

		private List<XadesTimestamp> getSigAndRefsTimestamps() {
			if (UnsignedSignaturePropertiesElement == null)
				return new List<XadesTimestamp>();
			return XadesQualifyingProperties.GetSignAndRefsTimestamps(UnsignedSignaturePropertiesElement, _namespaceManager);
		}

		private List<XadesTimestamp> getArchiveTimestamps() {
			if (UnsignedSignaturePropertiesElement == null)
				return new List<XadesTimestamp>();
			return XadesQualifyingProperties.GetArchiveTimestamps(UnsignedSignaturePropertiesElement, _namespaceManager);
		}

		/// <summary>
		/// Returns null when the signature has no SignedDataObjectProperties element.
		/// </summary>
		private CommitmentType getCommitmentType() {
			if (_signedDataObjectPropertiesElement == null)
				return null;
			return XadesQualifyingProperties.GetCommitmentType(_signedDataObjectPropertiesElement, _namespaceManager);
		}

		private DataObjectFormat getDataObjectFormat() {
			return XadesQualifyingProperties.GetDataObjectFormat(_signedDataObjectPropertiesElement, _namespaceManager);
		}

        /// <summary>
        /// The constructor loads an existing XmlSignature for further examination.
        /// </summary>
        public XmlSignature(XmlElement signatureElement, XmlIdResolutionTable idResolutionTable = null) {
            // The XML feature license is checked before the argument is looked at, so an
            // unlicensed call fails even when given null.
            LicenseManager.Check(Features.Xml);

            if (signatureElement == null) {
				throw new ArgumentNullException();
            }
            // Both the local name and the namespace must match. A "Signature" element in any other
            // namespace is rejected.
            if (signatureElement.LocalName != XmlNames.XmlDSig.Signature.LocalName || signatureElement.NamespaceURI != XmlNames.XmlDSig.Signature.Namespace) {
				throw new ArgumentException("The element given as parameter is not an XML Digital Signature element");
            }

            _signatureElement = signatureElement;
            _document = signatureElement.OwnerDocument;
            _namespaceManager = XmlUtil.CreateNamespaceManager(_document);
            // The optional IdResolutionTable is set on ExtendedSignedXml before LoadXml is called.
            _signedXml = new ExtendedSignedXml(signatureElement) { IdResolutionTable = idResolutionTable };
            _signedXml.LoadXml(signatureElement);
            // The references are copied here because processReferences later clears
            // SignedInfo.References and rebuilds it from this copy.
            _signedReferences = new List<System.Security.Cryptography.Xml.Reference>();
            foreach (var reference in _signedXml.SignedInfo.References)
            {
                _signedReferences.Add((System.Security.Cryptography.Xml.Reference)reference);
            }

			// signedInfo
			this._signedInfoElement = (XmlElement) signatureElement.SelectSingleNode(string.Format("./{0}", XmlNames.XmlDSig.SignedInfo), _namespaceManager);
			// A missing SignedInfo makes the signature unusable, so construction fails instead of
			// producing a partial object.
			if (this._signedInfoElement == null) {
				throw new Exception("XML Signature Verification failed: signedInfo element not found");
			}
			// attributes
			XmlAttribute idAttribute = signatureElement.Attributes[XmlNames.Attributes.Id];
            // Only a signature with an Id can be tied to its XAdES properties, because the lookup
            // below matches on Target="#Id".
            if (idAttribute != null) {
                this._signatureElementId = idAttribute.Value;
                // XAdES profile elements
                var qualifyingPropertiesQuery = string.Format("//{0}[@Target='#{1}']", XmlNames.Xades.QualifyingProperties, SignatureElementId);
                var qualifyingPropertiesNode = _document.SelectSingleNode(qualifyingPropertiesQuery, _namespaceManager);
                if (qualifyingPropertiesNode != null) {
                    // The XAdES license is required only when qualifying properties exist, so
                    // plain XML-DSig signatures need only the XML feature.
                    LicenseManager.Check(Features.Xades);
                    var qualifyingProperties = (XmlElement)qualifyingPropertiesNode;
                    // SignedProperties must be a direct child of QualifyingProperties. The three
                    // lines below use a descendant search, so they also find elements nested under
                    // SignedProperties or UnsignedProperties.
                    this._signedPropertiesElement = (XmlElement)qualifyingProperties.SelectSingleNode(string.Format("./{0}", XmlNames.Xades.SignedProperties), _namespaceManager);
                    this._signedSignaturePropertiesElement = (XmlElement)qualifyingProperties.SelectSingleNode(string.Format(".//{0}", XmlNames.Xades.SignedSignatureProperties), _namespaceManager);
                    this._signedDataObjectPropertiesElement = (XmlElement)qualifyingProperties.SelectSingleNode(string.Format(".//{0}", XmlNames.Xades.SignedDataObjectProperties), _namespaceManager);
                    this._unsignedSignaturePropertiesElement = (XmlElement)qualifyingProperties.SelectSingleNode(string.Format(".//{0}", XmlNames.Xades.UnsignedSignatureProperties), _namespaceManager);
                }
            }
            // Runs after the unsigned properties element is known, because CertificateValues is
            // read from it.
            this._certificates = getCertificates(signatureElement, this.UnsignedSignaturePropertiesElement, _namespaceManager);
            _certificateStore = new MemoryCertificateStore(_certificates);
            // May leave SigningCertificate null when no single candidate is found. A caller can
            // set it before validating, and validate throws if it is still null.
            this.SigningCertificate = guessSigningCertificate(this._certificates, this.SigningCertificateReferences);
            // signature value
            var signatureValueNode = signatureElement.SelectSingleNode(string.Format("./{0}", XmlNames.XmlDSig.SignatureValue), _namespaceManager);
            // A missing SignatureValue element makes construction fail.
            if (signatureValueNode == null) {
				throw new Exception("XML Signature Verification failed: signatureValue element not found");
            }
            // The value is decoded once here and reused by both core validation paths.
            this._signatureValue = XmlUtil.FromBase64(signatureValueNode.InnerText);
            // signature method
            var signatureMethodNode = this._signedInfoElement.SelectSingleNode(string.Format("./{0}[@{1}]", XmlNames.XmlDSig.SignatureMethod, XmlNames.Attributes.Algorithm), _namespaceManager);
            if (signatureMethodNode == null) {
				throw new Exception("XML Signature Verification failed: signatureMethod element not found");
            }
            this.SignatureAlgorithm = SignatureAlgorithm.GetInstanceByXmlUri(signatureMethodNode.Attributes[XmlNames.Attributes.Algorithm].Value);
            var references = XmlUtil.GetElements(_signedInfoElement.SelectNodes(string.Format("./{0}", XmlNames.XmlDSig.Reference), _namespaceManager));
            // validate detached signature type
            var detachedReferences = references.Where(e => !e.HasAttribute(XmlNames.Attributes.Type) || string.IsNullOrEmpty(e.GetAttribute(XmlNames.Attributes.Type)));
            if (!detachedReferences.Any()) {
                throw new Exception("XML Digital Signature Validation Failed: Reference for a detached signature was not found");
            }
            if (detachedReferences.Count() > 1) {
                throw new Exception("XML Digital Signature Validation Failed: More than one reference for a detached signature was found");
            }
            this._referenceElement = detachedReferences.First();
            // validate SignedProperties
            var signedPropertiesReferences = references.Where(e => e.GetAttribute(XmlNames.Attributes.Type) == "http://uri.etsi.org/01903#SignedProperties");
            if (signedPropertiesReferences.Count() > 1) {
                throw new Exception("XML Digital Signature Validation Failed: More than one reference for <SignedProperties> element found");
            }
            _signedPropertiesReferenceElement = signedPropertiesReferences.FirstOrDefault();
            XmlAttribute referenceUriAttribute = this._referenceElement.Attributes[XmlNames.Attributes.Uri];
            // Inspect Uri attribute
            if (referenceUriAttribute == null) {
                this.SignedEntityType = XmlSignedEntityTypes.DetachedResource;
                _signedDetachedResourceUri = null; // cannot be defined
                return;
            }
            string referenceUri = referenceUriAttribute.Value;
            // An empty Uri means the reference covers the whole document containing the signature.
            if (string.IsNullOrEmpty(referenceUri)) {
                // Uri == "": the signature covers the whole XML document
                this.SignedEntityType = XmlSignedEntityTypes.FullXml;
                return;
            }
            if (referenceUri.StartsWith("#")) {
                // Uri starts with "#": The XmlSignature targets a XML element
                this.SignedEntityType = XmlSignedEntityTypes.XmlElement;
                // Example: "#doc1" gives elementId "doc1", which is looked up with
                // SignedXml.GetIdElement. If no element has that Id, construction fails.
                var elementId = referenceUri.Substring(1);
                this._signedElementField = SignedXml.GetIdElement(_document, elementId);
                if (this._signedElementField == null) {
					throw new Exception("XML Digital Signature Validation Failed: Could not find signed element with id '" + elementId + "'");
                }
            }
            else {
                // Uri are regular URLs: The XmlSignature targets an external resource
                this.SignedEntityType = XmlSignedEntityTypes.DetachedResource;
                this._signedDetachedResourceUri = referenceUri;
            }
		}

		/// <summary>
		/// Validates the XML Signature using the specified policy.
		/// </summary>
		public ValidationResults Validate(XmlPolicySpec policy, ValidationContext validationContext, Func<string, byte[]> detachedResourceResolver = null) {
			// The cast makes the call go to the overload taking IXmlPolicyMapperBySignature, which
			// then calls validate.
			return Validate((IXmlPolicyMapperBySignature)new XmlStaticPolicyMapper(policy), validationContext, detachedResourceResolver);
		}

		/// <summary>
		/// Validates the XML Signature and maps it to a XML policy using the specified policy mapper.
		/// </summary>
		public ValidationResults Validate(IXmlPolicyMapper policyMapper, ValidationContext validationContext, Func<string, byte[]> detachedResourceResolver = null) {
			// Wraps a simple mapper in an adapter so that all overloads share the signature-aware
			// path.
			return Validate(new XmlPolicyMapperBySignatureFromSimpleMapper(policyMapper), validationContext, detachedResourceResolver);
		}

		/// <summary>
		/// Validates the XML Signature and maps it to a XML policy using the specified policy mapper.
		/// </summary>
		public ValidationResults Validate(IXmlPolicyMapperBySignature policyMapper, ValidationContext validationContext, Func<string, byte[]> detachedResourceResolver = null) {
			// Overloads that take a context pass a null date; overloads that take a date pass a
			// null context. validateLayers builds a context from the date when no context is
			// given.
			return validate(policyMapper, null, detachedResourceResolver, validationContext);
		}

		/// <summary>
		/// Validates the XML Signature using the specified policy and the given date as reference.
		/// </summary>
		public ValidationResults Validate(XmlPolicySpec policy, DateTimeOffset? dateReference = null, Func<string, byte[]> detachedResourceResolver = null) {
			return Validate((IXmlPolicyMapperBySignature)new XmlStaticPolicyMapper(policy), dateReference, detachedResourceResolver);
		}

		/// <summary>
		/// Validates the XML Signature and maps it to a XML policy using the given date as reference.
		/// </summary>
		public ValidationResults Validate(IXmlPolicyMapper policyMapper, DateTimeOffset? dateReference = null, Func<string, byte[]> detachedResourceResolver = null) {
			return Validate(new XmlPolicyMapperBySignatureFromSimpleMapper(policyMapper), dateReference, detachedResourceResolver);
		}

		/// <summary>
		/// Validates the XML Signature and maps it to a XML policy using the given date as reference.
		/// </summary>
		public ValidationResults Validate(IXmlPolicyMapperBySignature policyMapper, DateTimeOffset? dateReference = null, Func<string, byte[]> detachedResourceResolver = null) {
			// With no date and no context, validateLayers starts without a reference date.
			return validate(policyMapper, dateReference, detachedResourceResolver, null);
		}

		private ValidationResults validate(IXmlPolicyMapperBySignature policyMapper, DateTimeOffset? dateReference = null, Func<string, byte[]> detachedResourceResolver = null, ValidationContext validationContext = null) {
            // Core validation needs the signing certificate's public key and chain validation
            // needs the certificate itself, so nothing runs without it.
            if (this.SigningCertificate == null) {
                throw new InvalidOperationException("Cannot perform signature validation without a SigningCertificate");
            }

			ValidationResults results = new ValidationResults();

			XmlPolicySpec policy;
			try {
				// An unacceptable policy becomes an error item and stops validation early, with no
				// other checks run. Any other exception from the mapper propagates to the caller.
				policy = policyMapper.GetPolicy(this);
			} catch (UnacceptableSignaturePolicyException pmex) {
				results.AddError(new ValidationItem(ValidationItemTypes.UnacceptableSignaturePolicy, pmex.Message));
				return results;
			}

			// Process the references to external resources
			_detachedResourceResolver = detachedResourceResolver;
			// Must run before performCoreValidation, because it replaces the references in
			// SignedXml with ones that carry the detached content.
			processReferences();


			// Each step runs even if an earlier one failed, so the merged result reports every
			// problem rather than only the first.
			results.MergeWith(validateSchema(policy));

			// Do CheckSignature
			results.MergeWith(performCoreValidation(policy));

			// Validate the protection of SigningCertificate
			results.MergeWith(validateSigningCertificateProtection(policy));

			results.MergeWith(validateSignedSignatureProperties(policy));

			results.MergeWith(validateUnsignedSignatureProperties(policy));

			results.MergeWith(validateLayers(policy, dateReference, validationContext));

			return results;
		}

		/// <summary>
		/// Rebuilds the references of the signed info, loading the content of references to detached resources.
		/// Only whole external resources are supported (no fragment, xpointer, xpath, ...).
		/// </summary>
		private void processReferences() {
			// Rules per reference: no Uri requires SignedDetachedResourceContent; a Uri that is
			// not empty and does not start with "#" uses SignedDetachedResourceContent if set,
			// otherwise the resolver; an empty or "#" Uri is kept unchanged. Example: Uri
			// "doc.pdf", no content property, and a resolver returning bytes gives a new
			// stream-backed Reference. A missing content source throws InvalidOperationException.
			var xmlReferencesList = new List<System.Security.Cryptography.Xml.Reference>();
			byte[] content;
			foreach (var reference in _signedReferences) {
				content = null;
				if (reference.Uri == null) {
					if (SignedDetachedResourceContent == null) {
						throw new InvalidOperationException("The attribute Uri of the Reference element is missing and the SignedDetachedResourceContent property is not set, preventing the validation of the signed data object");
					}
					content = SignedDetachedResourceContent;
				} else if (reference.Uri != String.Empty && !reference.Uri.StartsWith("#")) {
					if (SignedDetachedResourceContent == null) {
						if (_detachedResourceResolver == null) {
							throw new InvalidOperationException("The Reference element points to a detached resource and neither the SignedDetachedResourceContent property nor a detached resource resolver is set, preventing the validation of the signed data object");
						}
						try {
							content = _detachedResourceResolver(reference.Uri);
						} catch (Exception ex) {
							// Resolver failures are rethrown with the Uri, so they abort the whole
							// validation instead of becoming a result item.
							throw new Exception("Could not resolve the reference " + reference.Uri, ex);
						}
					} else {
						// When SignedDetachedResourceContent is set, it is used for every detached
						// Uri and the resolver is not called.
						content = SignedDetachedResourceContent;
					}
				} 
				if (content != null) {
					// A Reference built over a stream makes SignedXml digest these bytes instead
					// of dereferencing the Uri. Digest method and value, Id, transforms, Type and
					// Uri are copied so the reference otherwise matches the original.
					var newReference = new System.Security.Cryptography.Xml.Reference(new MemoryStream(content));
					newReference.DigestMethod = reference.DigestMethod;
					newReference.DigestValue = reference.DigestValue;
					newReference.Id = reference.Id;
					newReference.TransformChain = reference.TransformChain;
					newReference.Type = reference.Type;
					newReference.Uri = reference.Uri;
					xmlReferencesList.Add(newReference);
				} else {
					xmlReferencesList.Add(reference);
				}
			}
			// The list is cleared and refilled in the original order, so the rebuilt references
			// line up with the references listed in the signed SignedInfo.
			SignedXml.SignedInfo.References.Clear();
			xmlReferencesList.ForEach(reference => SignedXml.SignedInfo.AddReference(reference));
		}

		private ValidationResults validateSchema(XmlPolicySpec policy) {
			ValidationResults results = new ValidationResults();
			// The Signature subtree is imported into a new, empty document, so only the signature
			// and what it contains are checked against the schema, independent of the surrounding
			// document.
			var xmlDocument = new XmlDocument();
			var signatureElement = xmlDocument.ImportNode(this.SignatureElement, true);
			xmlDocument.AppendChild(signatureElement);
			var bytes = XmlUtil.EncodeXml(xmlDocument);

			try {
				var schemaSettings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
				schemaSettings.Schemas.Add(XMLSIGNATURE_SCHEMA);
				using (var memStream = new MemoryStream(bytes)) {
					// With ValidationType.Schema set and no event handler attached, validation
					// errors are thrown as exceptions while reading. Reading to the end therefore
					// validates the whole subtree.
					XmlReader reader = XmlReader.Create(memStream, schemaSettings);
					while (reader.Read()) ;
				}
				results.AddPassedCheck(Language.GetString(XadesMessageKeys.SignatureSchemeValid));
			} catch (Exception ex) {
				// Any exception, including parse errors, becomes an InvalidXmlSignatureSchema
				// item. Its severity depends on policy.ValidationLevels.
				results.AddFailure(new ValidationItem(ValidationItemTypes.InvalidXmlSignatureSchema, "XML Signature failed XML Schema validation", ex), policy.ValidationLevels);
			}
			return results;
		}

		private ValidationResults performCoreValidation(XmlPolicySpec policy) {
			ValidationResults results = new ValidationResults();
			string message = null;

			// Converts the certificate's encoded bytes into the framework type that
			// PkiCheckSignature takes.
			var signingCert = new System.Security.Cryptography.X509Certificates.X509Certificate2(SigningCertificate.EncodedValue);

			// If this check fails, a second validation path is tried below. Its exception message,
			// if any, becomes the failure message.
			var verified = SignedXml.PkiCheckSignature(signingCert, true);
			if (verified == false) {
				try {
					verified = performMelsanoCoreValidation();
				} catch (Exception ex) {
					// The exception is swallowed and verified stays false, so the failure is
					// reported as a result item instead of being thrown.
					message = ex.Message;
				}
			}
			if (verified) {
				results.AddPassedCheck(Language.GetString(XadesMessageKeys.SignatureCoreValidationPassed));
			}
			else {
				// The message is empty when the fallback returned false without throwing.
				results.AddFailure(new ValidationItem(ValidationItemTypes.XmlDSigCoreValidationFailed, message ?? string.Empty), policy.ValidationLevels);
			}
			return results;
		}

		/// <summary>
		/// Second validation path: each reference must match its DigestValue under at least one of
		/// four canonical byte forms, which are the combinations of the two boolean flags passed to
		/// GetCanonicalReferenceBytes. The first reference that matches none throws a
		/// CryptographicException. Then SignedInfo is verified in two canonical forms, and either
		/// one passing is enough.
		/// </summary>
		private bool performMelsanoCoreValidation() {
			foreach (System.Security.Cryptography.Xml.Reference reference in SignedXml.Signature.SignedInfo.References) {
				var digestAlg = DigestAlgorithm.GetInstanceByXmlUri(reference.DigestMethod);

				if (!digestAlg.ComputeHash(XmlUtil.GetCanonicalReferenceBytes(SignedXml, _document, reference, _namespaceManager, false, true)).ByteArraySequenceEqual(reference.DigestValue) &&
					!digestAlg.ComputeHash(XmlUtil.GetCanonicalReferenceBytes(SignedXml, _document, reference, _namespaceManager, false, false)).ByteArraySequenceEqual(reference.DigestValue) &&
					!digestAlg.ComputeHash(XmlUtil.GetCanonicalReferenceBytes(SignedXml, _document, reference, _namespaceManager, true, true)).ByteArraySequenceEqual(reference.DigestValue) &&
					!digestAlg.ComputeHash(XmlUtil.GetCanonicalReferenceBytes(SignedXml, _document, reference, _namespaceManager, true, false)).ByteArraySequenceEqual(reference.DigestValue)) {
					throw new CryptographicException("Invalid digest for Reference '" + reference.Uri + "'");
				}
			}

			// The CSP comes from the signing certificate and the digest algorithm of the declared
			// signature method, so VerifyData hashes with that algorithm.
			var csp = SigningCertificate.GetSignatureCsp(this.SignatureAlgorithm.DigestAlgorithm);
			return csp.VerifyData(XmlUtil.GetCanonicalSignedInfoBytes(SignedXml.SignedInfo, true), this.SignatureValue) || csp.VerifyData(XmlUtil.GetCanonicalSignedInfoBytes(SignedXml.SignedInfo, false), this.SignatureValue);
		}

		private ValidationResults validateSigningCertificateProtection(XmlPolicySpec policy) {
			ValidationResults results = new ValidationResults();
			// Without a SigningCertificate property, nothing binds the signer's certificate to the
			// signed data, so a failure is added at the policy's validation level.
			if (SigningCertificateReferences == null) {
				results.AddFailure(new ValidationItem(ValidationItemTypes.SignatureVulnerableToSignerSubstitution, "Signature is vulnerable to signer's certificate substitution"), policy.ValidationLevels);
				
			}
			else if (SigningCertificateReferences != null) {
				// The chosen certificate is hashed with each reference's own algorithm. Example: a
				// reference with a SHA-256 hash matches only if SHA-256 over the certificate's
				// encoded bytes equals that hash.
				if (isCertificateInReferenceList(SigningCertificate, SigningCertificateReferences)) {
					results.AddPassedCheck(Language.GetString(XadesMessageKeys.SigningCertificateDigestValid));
				} else {
					results.AddFailure(new ValidationItem(ValidationItemTypes.SigningCertificateDigestMismatch), policy.ValidationLevels);
				}
			}
			return results;
		}

		private ValidationResults validateSignedSignatureProperties(XmlPolicySpec policy) {
			ValidationResults results = new ValidationResults();

			// Presence is checked against the policy's requirement level; the time check below
			// runs only when a signing time was parsed.
			validateSignedPropertyPresence(results, XmlNames.Xades.SigningTime.LocalName, policy.Validation.SigningTimeProperty, SigningTime.HasValue);
			if (SigningTime.HasValue) {
				// 5.3.2 Validation of XAdES Signatures - Time-related validation. The new date/time obtained as a result of the validation of the signing-time should be formally in the range defined
				// in the certificate as being its validity period.
				if (SigningTime.Value < SigningCertificate.ValidityStart) {
					results.AddFailure(new ValidationItem(ValidationItemTypes.SigningTimeOutOfCertificateValidity, "Signing time {0} is out of the validity period of signing certificate ({1})", SigningTime.Value, SigningCertificate.ValidityStart), policy.ValidationLevels);
				} else if (SigningTime.Value > SigningCertificate.ValidityEnd) {
					results.AddFailure(new ValidationItem(ValidationItemTypes.SigningTimeOutOfCertificateValidity, "Signing time {0} is out of the validity period of signing certificate ({1})", SigningTime.Value, SigningCertificate.ValidityEnd), policy.ValidationLevels);
				} else {
					results.AddPassedCheck(Language.GetString(XadesMessageKeys.SigningTimePropertyCoherent));
				}
			}

			validateSignedPropertyPresence(results, XmlNames.Xades.SigningCertificate.LocalName, policy.Validation.SigningCertificateProperty, SigningCertificateReferences != null);
			
			// SignaturePolicyId verification
			validateSignedPropertyPresence(results, XmlNames.Xades.SignaturePolicyIdentifier.LocalName, policy.Validation.SignaturePolicyIdentifierProperty, PolicyIdentifier != null);
			// Identifiers are compared only when both the signature and the policy declare one. A
			// policy without a PolicyId accepts any declared identifier.
			if (PolicyIdentifier != null && policy.PolicyId != null) {
				if (policy.PolicyId.SigPolicyId != null && PolicyIdentifier.SigPolicyId != policy.PolicyId.SigPolicyId) {
					results.AddFailure(new ValidationItem(ValidationItemTypes.SignaturePolicyMismatch, "Expected the signature policy identifier to be {1} but found {0}", PolicyIdentifier.SigPolicyId, policy.PolicyId.SigPolicyId), policy.ValidationLevels);
				}
				// A digest mismatch is tolerated when IsLegacyMismatchPolicyDigest accepts the
				// signature's identifier. Otherwise a policy mismatch failure is added.
				if (policy.PolicyId.SigPolicyHash != null && !PolicyIdentifier.SigPolicyHash.Equals(policy.PolicyId.SigPolicyHash) &&
					!XmlUtil.IsLegacyMismatchPolicyDigest(PolicyIdentifier)) {
					results.AddFailure(new ValidationItem(ValidationItemTypes.SignaturePolicyMismatch, "The policy digest generated following the ETSI TR 102 272 does not cover all the generating policy (policy details are stored in external files and the digest ignores some characters). This will invalidate the signature because it will fix any non trivial changes in the policy file."), policy.ValidationLevels);
				}
			}
			return results;
		}

		private ValidationResults validateUnsignedSignatureProperties(XmlPolicySpec policy) {
			ValidationResults results = new ValidationResults();
			// Presence checks go into their own result, so the summary passed check can be added
			// only when none of them produced an error or warning.
			ValidationResults propResults = new ValidationResults();

			validateUnsignedPropertyPresence(propResults, XmlNames.Xades.CompleteCertificateRefs.LocalName,
				policy.Validation.CompleteCertificateReferences, CompleteCertificateRefs.ListAny());
			// Revocation references count as present if either CRL or OCSP references exist;
			// RevocationValues below uses the same either-or rule.
			validateUnsignedPropertyPresence(propResults, XmlNames.Xades.CompleteRevocationRefs.LocalName,
				policy.Validation.CompleteRevocationReferences,
				CompleteRevocationRefs.CrlReferences.ListAny() || CompleteRevocationRefs.OcspReferences.ListAny());
			validateUnsignedPropertyPresence(propResults, XmlNames.Xades.CertificateValues.LocalName,
				policy.Validation.CertificateValues, CertificateValues.ListAny());
			validateUnsignedPropertyPresence(propResults, XmlNames.Xades.RevocationValues.LocalName,
				policy.Validation.RevocationValues, RevocationValues.Crls.ListAny() || RevocationValues.Ocsps.ListAny());
			validateUnsignedPropertyPresence(propResults, XmlNames.Xades.SignatureTimeStamp.LocalName,
				policy.Validation.SignatureTimestamp, SignatureTimestamps.ListAny());
			validateUnsignedPropertyPresence(propResults, XmlNames.Xades.SigAndRefsTimeStamp.LocalName,
				policy.Validation.SigAndRefsTimestamp, SigAndRefsTimestamps.ListAny());
			validateUnsignedPropertyPresence(propResults, XmlNames.XadesV141.ArchiveTimeStamp.LocalName,
				policy.Validation.ArchiveTimestamp, ArchiveTimestamps.ListAny());

			// The summary is also added when the policy neither requires nor forbids any of these
			// properties, because no failure was recorded.
			if (!propResults.HasErrors && !propResults.HasWarnings) {
				propResults.AddPassedCheck(Language.GetString(XadesMessageKeys.NoRequiredUnsignedPropertyMissing));
			}

			results.MergeWith(propResults);

            // 4.4.2.2 Unknown qualifying properties. Control should not accept a signature if the signature has some qualifying properties that are not
            // defined in 4.4.1 and in the companion Technical specification (for XAdES180103 the companion specification is XAdES04161, XAdES130402
            // or XAdES141).
            if (UnsignedSignaturePropertiesElement != null) {
                // Allowed names for direct children of UnsignedSignatureProperties. Any other
                // child makes the signature fail the unknown-properties check.
                var knownPropertyNames = new string[] {
					XmlNames.Xades.CounterSignature.LocalName,
					XmlNames.Xades.SignatureTimeStamp.LocalName,
					XmlNames.Xades.CompleteCertificateRefs.LocalName,
					XmlNames.Xades.CompleteRevocationRefs.LocalName,
					XmlNames.Xades.AttributeCertificateRefs.LocalName,
					XmlNames.Xades.AttributeRevocationRefs.LocalName,
					XmlNames.Xades.SigAndRefsTimeStamp.LocalName,
					XmlNames.Xades.RefsOnlyTimeStamp.LocalName,
					XmlNames.Xades.CertificateValues.LocalName,
					XmlNames.Xades.RevocationValues.LocalName,
					XmlNames.Xades.AttrAuthoritiesCertValues.LocalName,
					XmlNames.Xades.AttributeRevocationValues.LocalName,
					XmlNames.XadesV141.ArchiveTimeStamp.LocalName
				};
				// A child counts as unknown if its namespace is not one of the three listed, or if
				// its local name is not in the list. Example: a foreign-namespace child named
				// SignatureTimeStamp is unknown because of its namespace.
				var unknownElements = XmlUtil.GetElements(UnsignedSignaturePropertiesElement.ChildNodes)
					.Where(
						e => 
							(e.NamespaceURI != XmlNames.XAdESNamespace &&
							e.NamespaceURI != XmlNames.XmlDSig.Namespace &&
							e.NamespaceURI != XmlNames.XadesV141.ArchiveTimeStamp.Namespace) ||
							!knownPropertyNames.Any(known => known == e.LocalName));
				if (unknownElements.Any()) {
					// Unknown elements are listed by their qualified Name, prefix included, and
					// joined with ", ".
					results.AddFailure(new ValidationItem(ValidationItemTypes.UnknownUnsignedAttributesPresent, "Signature Validation Failed (4.4.2.2) - Unknown Qualifying Properties: {0}", string.Join(", ", unknownElements.Select(e => e.Name))), policy.ValidationLevels);
				}
				else {
					results.AddPassedCheck(Language.GetString(XadesMessageKeys.NoUnknownUnsignedPropertyPresent));
				}
			}
			return results;
		}

		/// <summary>
		/// Levels that are neither required nor forbidden add nothing. The failure severity is the
		/// requirement level itself, not policy.ValidationLevels.
		/// </summary>
		private static void validateSignedPropertyPresence(ValidationResults results, string propName, ValidationRequirementLevels requirementLevel, bool propertyIsPresent) {
			if (InternalUtil.IsRequired(requirementLevel)) {
				if (!propertyIsPresent) {
					results.AddFailure(new ValidationItem(ValidationItemTypes.RequiredSignedAttributeMissing, "Required signed qualifying property {0} is absent", propName), requirementLevel);
				}
				else {
					results.AddPassedCheck(Language.GetString(XadesMessageKeys.RequiredSignedPropertyPresent, propName));
				}
			} else if (InternalUtil.IsForbidden(requirementLevel)) {
				if (propertyIsPresent) {
					results.AddFailure(new ValidationItem(ValidationItemTypes.ForbiddenSignedAttributePresent, "Forbidden signed qualifying property {0} is present", propName), requirementLevel);
				}
				else {
					results.AddPassedCheck(Language.GetString(XadesMessageKeys.ForbiddenSignedPropertyNotPresent, propName));
				}
			}
		}

		/// <summary>
		/// Same logic as validateSignedPropertyPresence, but it records the unsigned-property item
		/// types and messages.
		/// </summary>
		private static void validateUnsignedPropertyPresence(ValidationResults results, string propName, ValidationRequirementLevels requirementLevel, bool propertyIsPresent) {
			if (InternalUtil.IsRequired(requirementLevel)) {
				if (!propertyIsPresent) {
					results.AddFailure(new ValidationItem(ValidationItemTypes.RequiredUnsignedAttributeMissing, "Required unsigned qualifying property {0} is absent", propName), requirementLevel);
				}
				else {
					results.AddPassedCheck(Language.GetString(XadesMessageKeys.RequiredUnsignedPropertyPresent, propName));
				}
			} else if (InternalUtil.IsForbidden(requirementLevel)) {
				if (propertyIsPresent) {
					results.AddFailure(new ValidationItem(ValidationItemTypes.ForbiddenUnsignedAttributePresent, "Forbidden unsigned qualifying property {0} is present", propName), requirementLevel);
				}
				else {
					results.AddPassedCheck(Language.GetString(XadesMessageKeys.ForbiddenUnsignedPropertyNotPresent, propName));
				}
			}
		}

		/// <summary>
		/// The layers are checked newest first: archive timestamps, then sig-and-refs timestamps,
		/// then signature timestamps. A valid layer replaces dateReference with the oldest valid
		/// time it found, and that time bounds the next layer. Example: an archive timestamp at T2
		/// is valid, so sig-and-refs timestamps are validated at T2, and the signing certificate is
		/// finally validated at the signature timestamp time if there is one.
		/// </summary>
		private ValidationResults validateLayers(XmlPolicySpec policy, DateTimeOffset? dateReference, ValidationContext context) {
			Stores.IReferencedCrlStore referencedCrlStore = null;

			ValidationResults resultsTsa;
			ValidationResults results = new ValidationResults();

			// When only a date is given, a context is built whose CRL store links this signature's
			// embedded CRLs with the online store.
			if (context == null && dateReference != null) {
				context = new ValidationContext();
				context.DateReference = dateReference.Value;
				context.CrlStore = new LinkedCrlStore(new XmlSignatureCrlStore(this), OnlineCrlStore.Instance);
			}

			if (ArchiveTimestamps.ListAny()) {
				DateTimeOffset? date;
				resultsTsa = validateArchiveTimestamps(policy, referencedCrlStore, dateReference, context, out date);
				if (resultsTsa.IsValid) {
					// dateReference moves only when the layer produced a different time, and the
					// change is reported as a passed check that carries the layer's results.
					if (date != dateReference) {
						dateReference = date;
						results.AddPassedCheck(new ValidationItem(ValidationItemTypes.Success, resultsTsa, string.Format("Re-verification of Attribute Certificates, Certificate Chains, and Revocation Status performed using the date obtained on the ArchiveTimestamp validation ({0})", date)));
					}
					
					// Re-verification of Certificate Chains and Revocation Status
					// 5.3.2 Validation of XAdES Signatures.
					// Archive-time-stamp:
					// Certificate and Revocation constraints should be tested in the same manner as for
					// signature-time-stamp but using as upper bound time for validity of their certificates the time indicated in the archive-time-stamp.
					context = context ?? new ValidationContext { DateReference = dateReference.Value, CrlStore = new XmlSignatureCrlStore(this) };
				} else {
					// An invalid layer is only a warning: dateReference stays as it was, and the
					// remaining layers still run.
					results.AddWarning(new ValidationItem(ValidationItemTypes.CannotValidateArchiveTimestampPrecedence,
						resultsTsa, "Could not validate ArchiveTimestamp(s), signature time remains " + (dateReference == null ? "now" : "" + dateReference)));
				}
			}
			if (SigAndRefsTimestamps.ListAny()) {
				DateTimeOffset? date;
				resultsTsa = validateSigAndRefsTimestamps(policy, referencedCrlStore, dateReference, context, out date);
				if (resultsTsa.IsValid) {
					if (date != dateReference) {
						dateReference = date;
						results.AddPassedCheck(new ValidationItem(ValidationItemTypes.Success, resultsTsa, string.Format("Re-verification of Attribute Certificates, Certificate Chains, and Revocation Status performed using the date obtained on the SigAndRefsTimestamp validation ({0})", date)));
					}

					// Re-verification of Certificate Chains and Revocation Status
					// 5.3.2 Validation of XAdES Signatures.
					// Signature-and-refs-time-stamp:
					// The time indicated in this time-stamp could be used as the time for validity lower bound,
					// thus showing that the associated certificates were not-expired at the time the time stamp was produced.
					context = context ?? new ValidationContext { DateReference = dateReference.Value, CrlStore = new XmlSignatureCrlStore(this) };
				} else {
					results.AddWarning(new ValidationItem(ValidationItemTypes.CannotValidateSigAndRefsTimestampPrecedence,
						resultsTsa, "Could not validate SigAndRefsTimestamp(s), signature time remains " + (dateReference == null ? "now" : "" + dateReference)));
				}
			}

			// The earliest valid signature timestamp does not change dateReference. It is
			// preferred over dateReference as the date for certificate validation.
			DateTimeOffset? signatureTimestamp = null;
			if (SignatureTimestamps.ListAny()) {
				resultsTsa = validateSignatureTimestamps(policy, referencedCrlStore, dateReference, context, out signatureTimestamp);
				if (resultsTsa.IsValid) {
					if (signatureTimestamp != null) {
						results.AddPassedCheck(new ValidationItem(ValidationItemTypes.Success, resultsTsa, string.Format("TSP at {0} refers to this signature", signatureTimestamp)));
					}
				}
				else {
					results.AddWarning(new ValidationItem(ValidationItemTypes.CannotValidateSignatureTimestampPrecedence,
						resultsTsa, "Could not validate SignatureTimestamp(s), signature time remains " + (dateReference == null ? "now" : "" + dateReference)));
				}
			}

			// get time from timestamps, if present
			DateTimeOffset? suggestedDate = signatureTimestamp ?? dateReference;
			// if not timestamped, use the date of the validation context
			if (suggestedDate == null && context != null) {
				suggestedDate = context.DateReference;
			}

			// This signature is passed as the certificate store so the embedded certificates help
			// build the chain. The date is the signature timestamp, else the layered date, else
			// the context's date, else null.
			var certValidationOptions = new CertificateValidationOptions(policy) {
				CertificateStore = this,
				DateReference = suggestedDate,
				ValidationContext = context,
				ValidationLevels = policy.ValidationLevels
			};
			results.MergeWith(this.SigningCertificate.Validate(certValidationOptions));

			return results;
		}

		/// <summary>
		/// When the policy has no signature-timestamp policy, each timestamp is only reported as
		/// ignored, none counts as valid, and the final "all failed" error follows. Among valid
		/// timestamps the earliest time is kept. Example: valid timestamps at T1 and T2 with T1
		/// earlier give T1.
		/// </summary>
		private ValidationResults validateSignatureTimestamps(XmlPolicySpec policy, Stores.IReferencedCrlStore referencedCrlStore, DateTimeOffset? textProtectedByTime, Stores.ValidationContext context, out DateTimeOffset? signatureTimestamp) {
			signatureTimestamp = null;
			ValidationResults results = new ValidationResults();
			foreach (XadesTimestamp timestamp in SignatureTimestamps) {
				try {
					if (policy.SignatureTimestampPolicy == null) {
						results.AddWarning(new ValidationItem(ValidationItemTypes.SignatureTimestampIgnored, "Signature timestamp was issued by {0} at {1} but the policy is configured to ignore it", timestamp.EncapsulatedTimestamp.Signers.First().SigningCertificate.SubjectDisplayName, timestamp.EncapsulatedTimestamp.GenTime));
						continue;
					}

                    ValidationResults timestampResults = validateSignatureTimestamp(policy, referencedCrlStore, textProtectedByTime, timestamp, context);
					if (timestampResults.IsValid) {
						if (signatureTimestamp == null || timestamp.EncapsulatedTimestamp.GenTime < signatureTimestamp) {
							signatureTimestamp = timestamp.EncapsulatedTimestamp.GenTime;
						}
						results.AddPassedCheck(new ValidationItem(ValidationItemTypes.Success, timestampResults, "Valid SignatureTimestamp from {0} at {1}{2}", timestamp.EncapsulatedTimestamp.Signers.First().SigningCertificate.SubjectDisplayName,
							timestamp.EncapsulatedTimestamp.GenTime, timestampResults.HasWarnings ? ", but with warnings" : string.Empty));
					}
					else {
						results.AddWarning(new ValidationItem(ValidationItemTypes.InvalidSignatureTimestamp, timestampResults, "SignatureTimestamp validation failed for timestamp from {0} at {1}", timestamp.EncapsulatedTimestamp.Signers.First().SigningCertificate.SubjectDisplayName,
							timestamp.EncapsulatedTimestamp.GenTime));
					}
				} catch (Exception ex) {
					// A timestamp that throws while being read is only a warning and is logged;
					// the loop continues with the next one.
					results.AddWarning(new ValidationItem(ValidationItemTypes.InvalidSignatureTimestamp, "Could not load the SignatureTimestamp"));					
					Logger.Warning(ex, "Could not load the SignatureTimestamp");
				}
			}
			// An error is added when timestamps exist but none is valid, which also covers the
			// case where all of them were ignored by policy.
			if (SignatureTimestamps.Count > 0 && !signatureTimestamp.HasValue) {
				results.AddError(new ValidationItem(ValidationItemTypes.InvalidSignatureTimestamp, "All SignatureTimestamp failed validation"));
			}
			return results;
		}

		/// <summary>
		/// One timestamp is checked in three steps: it must have exactly one signer; a missing
		/// timestamping EKU is recorded but checking continues; the message imprint must match.
		/// Only then is the timestamp's CMS signature validated.
		/// </summary>
		private ValidationResults validateSignatureTimestamp(XmlPolicySpec policy, IReferencedCrlStore referencedCrlStore, DateTimeOffset? textProtectedByTime, XadesTimestamp timestamp, ValidationContext context) {
			ValidationResults results = new ValidationResults();
			
			CadesTimestamp encapsulatedTimestamp = timestamp.EncapsulatedTimestamp;
			if (encapsulatedTimestamp.Signers.Count != 1) {
				results.AddError(new ValidationItem(ValidationItemTypes.TimestampWithMoreThanOneSigner));
				return results;
			}

			if ((encapsulatedTimestamp.Signers.First().SigningCertificate.ExtendedKeyUsage & ExtendedKeyUsage.TimeStamping) != ExtendedKeyUsage.TimeStamping) {
				results.AddError(new ValidationItem(ValidationItemTypes.InvalidKeyUsage, "Certificate of the TSA is missing Extended Key Usage (EKU) extension for timestamping"));
			}
			// verify if the timestamp refers to this XmlSignature
			var encodedMessageImprint = XadesQualifyingProperties.EncodeSignatureTimestampMessageImprint(SignatureElement, timestamp.Canonicalization, _namespaceManager);

			if (!encapsulatedTimestamp.TstInfo.MessageImprint.Algorithm.ComputeHash(encodedMessageImprint).ByteArraySequenceEqual(encapsulatedTimestamp.TstInfo.MessageImprint.Value)) {
				results.AddError(new ValidationItem(ValidationItemTypes.TimestampMessageImprintMismatch));
				return results;
			}
			results.AddPassedCheck(Language.GetString(CadesMessageKeys.TimestampMessageImprintValid), 
				Language.GetString(CadesMessageKeys.SignatureTimestamp));

			// The timestamp's own signature and certificate are validated under the
			// signature-timestamp policy. textProtectedByTime is the date set by the higher
			// layers.
			results.MergeWith(encapsulatedTimestamp.ValidateSignature(encapsulatedTimestamp.Signers.First(), policy.SignatureTimestampPolicy,
				textProtectedByTime, referencedCrlStore, context));


			return results;
		}

		/// <summary>
		/// Newest first: date starts at the incoming bound, and each valid timestamp's time becomes
		/// the bound for the next, older one. Example: for A newer than B, with A valid, B is
		/// checked at A's time and date ends at B's time if B is valid. If A is invalid, B is
		/// checked at the incoming bound.
		/// </summary>
		private ValidationResults validateArchiveTimestamps(XmlPolicySpec policy, Stores.IReferencedCrlStore referencedCrlStore, DateTimeOffset? textProtectedByTime, Stores.ValidationContext context, out DateTimeOffset? date) {
			date = textProtectedByTime;
			ValidationResults results = new ValidationResults();
			var policyToUse = policy.ArchiveTimestampPolicy;
			foreach (XadesTimestamp timestamp in ArchiveTimestamps.OrderByDescending(t => t.EncapsulatedTimestamp.GenTime)) {
				try {
					ValidationResults timestampResults = validateArchiveTimestamp(timestamp, policyToUse, referencedCrlStore, date, context);
					if (timestampResults.IsValid) {
						date = timestamp.EncapsulatedTimestamp.GenTime;
						results.AddPassedCheck(new ValidationItem(ValidationItemTypes.Success, timestampResults, string.Format("Valid ArchiveTimestamp from {0} at {1}{2}", timestamp.EncapsulatedTimestamp.Signers.First().SigningCertificate.SubjectDisplayName, timestamp.EncapsulatedTimestamp.GenTime,
							timestampResults.HasWarnings ? ", but with warnings" : string.Empty)));
					}
					else {
						results.AddWarning(new ValidationItem(ValidationItemTypes.InvalidArchiveTimestamp, timestampResults, string.Format("ArchiveTimestamp validation failed for timestamp from {0} at {1}", timestamp.EncapsulatedTimestamp.Signers.First().SigningCertificate.SubjectDisplayName, timestamp.EncapsulatedTimestamp.GenTime)));
					}
					policyToUse = policy.ArchiveTimestampPolicy;
				} catch (Exception ex) {
					results.AddWarning(new ValidationItem(ValidationItemTypes.InvalidArchiveTimestamp, "Could not load the ArchiveTimestamp"));
					Logger.Warning(ex, "Could not load the ArchiveTimestamp");
				}
			}
			// date still equal to the incoming bound means no archive timestamp was accepted,
			// which is turned into an error.
			if (ArchiveTimestamps.Count > 0 && date == textProtectedByTime) {
				results.AddError(new ValidationItem(ValidationItemTypes.InvalidArchiveTimestamp, "All ArchiveTimestamps failed validation"));
			}
			return results;
		}

		/// <summary>
		/// Same checks as validateSignatureTimestamp, but the imprint also takes SignedXml and the
		/// timestamp itself, as EncodeArchiveTimestampMessageImprint requires.
		/// </summary>
		private ValidationResults validateArchiveTimestamp(XadesTimestamp timestamp, CadesPolicySpec policyToUse, Stores.IReferencedCrlStore referencedCrlStore, DateTimeOffset? textProtectedByTime, Stores.ValidationContext context) {
			ValidationResults results = new ValidationResults();
			if (timestamp.EncapsulatedTimestamp.Signers.Count != 1) {
				results.AddError(new ValidationItem(ValidationItemTypes.TimestampWithMoreThanOneSigner));
				return results;
			}

			if ((timestamp.EncapsulatedTimestamp.Signers.First().SigningCertificate.ExtendedKeyUsage & ExtendedKeyUsage.TimeStamping) != ExtendedKeyUsage.TimeStamping) {
				results.AddError(new ValidationItem(ValidationItemTypes.InvalidKeyUsage, "Certificate of the TSA is missing Extended Key Usage (EKU) extension for timestamping"));
			}
			// verify if the timestamp refers to this XmlSignature
			var encodedMessageImprint = XadesQualifyingProperties.EncodeArchiveTimestampMessageImprint(SignatureElement, SignedXml, timestamp.Canonicalization, _namespaceManager, timestamp);
			if (!timestamp.EncapsulatedTimestamp.TstInfo.MessageImprint.Algorithm.ComputeHash(encodedMessageImprint).ByteArraySequenceEqual(timestamp.EncapsulatedTimestamp.TstInfo.MessageImprint.Value)) {
				results.AddError(new ValidationItem(ValidationItemTypes.TimestampMessageImprintMismatch));
				return results;
			}
			results.AddPassedCheck(Language.GetString(CadesMessageKeys.TimestampMessageImprintValid),
				Language.GetString(CadesMessageKeys.ArchiveTimestamp));

			results.MergeWith(timestamp.EncapsulatedTimestamp.ValidateSignature(timestamp.EncapsulatedTimestamp.Signers.First(), policyToUse,
				textProtectedByTime, referencedCrlStore, context));

			return results;
		}

		/// <summary>
		/// Uses the same newest-first chaining as validateArchiveTimestamps: every valid timestamp
		/// moves date to its time, and the next one is checked at that time.
		/// </summary>
		private ValidationResults validateSigAndRefsTimestamps(XmlPolicySpec policy, Stores.IReferencedCrlStore referencedCrlStore, DateTimeOffset? textProtectedByTime, Stores.ValidationContext context, out DateTimeOffset? date) {
			date = textProtectedByTime;
			ValidationResults results = new ValidationResults();
			var policyToUse = policy.SigAndRefsTimestampPolicy;
			foreach (XadesTimestamp timestamp in SigAndRefsTimestamps.OrderByDescending(t => t.EncapsulatedTimestamp.GenTime)) {
				try {
					ValidationResults timestampResults = validateSigAndRefsTimestamp(timestamp, policyToUse, referencedCrlStore, date, context);
					if (timestampResults.IsValid) {
						date = timestamp.EncapsulatedTimestamp.GenTime;
						results.AddPassedCheck(new ValidationItem(ValidationItemTypes.Success, timestampResults, string.Format("Valid SigAndRefsTimestamp from {0} at {1}{2}", timestamp.EncapsulatedTimestamp.Signers.First().SigningCertificate.SubjectDisplayName, timestamp.EncapsulatedTimestamp.GenTime,
							timestampResults.HasWarnings ? ", but with warnings" : string.Empty)));
					}
					else {
						results.AddWarning(new ValidationItem(ValidationItemTypes.InvalidArchiveTimestamp, timestampResults, string.Format("SigAndRefsTimestamp validation failed for timestamp from {0} at {1}", timestamp.EncapsulatedTimestamp.Signers.First().SigningCertificate.SubjectDisplayName, timestamp.EncapsulatedTimestamp.GenTime)));
					}
					policyToUse = policy.ArchiveTimestampPolicy;
				} catch (Exception ex) {
					results.AddWarning(new ValidationItem(ValidationItemTypes.InvalidArchiveTimestamp, "Could not load the SigAndRefsTimestamp"));
					Logger.Warning(ex, "Could not load the SigAndRefsTimestamp");
				}
			}
			// No accepted timestamp leaves date unchanged, which produces the "all failed" error.
			if (SigAndRefsTimestamps.Count > 0 && date == textProtectedByTime) {
				results.AddError(new ValidationItem(ValidationItemTypes.InvalidArchiveTimestamp, "All SigAndRefsTimestamp failed validation"));
			}
			return results;
		}

		/// <summary>
		/// Single-signer check, EKU check and imprint match as in the other timestamp checks. Here
		/// the imprint comes from EncodeSigAndRefsTimestampMessageImprint over the signature
		/// element.
		/// </summary>
		private ValidationResults validateSigAndRefsTimestamp(XadesTimestamp timestamp, CadesPolicySpec policyToUse, Stores.IReferencedCrlStore referencedCrlStore, DateTimeOffset? textProtectedByTime, Stores.ValidationContext context) {
			ValidationResults results = new ValidationResults();

			if (timestamp.EncapsulatedTimestamp.Signers.Count != 1) {
				results.AddError(new ValidationItem(ValidationItemTypes.TimestampWithMoreThanOneSigner));
				return results;
			}


			if ((timestamp.EncapsulatedTimestamp.Signers.First().SigningCertificate.ExtendedKeyUsage & ExtendedKeyUsage.TimeStamping) != ExtendedKeyUsage.TimeStamping) {
				results.AddError(new ValidationItem(ValidationItemTypes.InvalidKeyUsage, "Certificate of the TSA is missing Extended Key Usage (EKU) extension for timestamping"));
			}
			// verify if the timestamp refers to this XmlSignature
			var encodedMessageImprint = XadesQualifyingProperties.EncodeSigAndRefsTimestampMessageImprint(SignatureElement, timestamp.Canonicalization, _namespaceManager);
			if (!timestamp.EncapsulatedTimestamp.TstInfo.MessageImprint.Algorithm.ComputeHash(encodedMessageImprint).ByteArraySequenceEqual(timestamp.EncapsulatedTimestamp.TstInfo.MessageImprint.Value)) {
				results.AddError(new ValidationItem(ValidationItemTypes.TimestampMessageImprintMismatch));
				return results;
			}
			results.AddPassedCheck(Language.GetString(CadesMessageKeys.TimestampMessageImprintValid),
				"SigAndRefsTimestamp");
			results.MergeWith(timestamp.EncapsulatedTimestamp.ValidateSignature(timestamp.EncapsulatedTimestamp.Signers.First(), policyToUse,
				textProtectedByTime, referencedCrlStore, context));

			return results;
		}



		#region Auxiliar methods

		/// <summary>
		/// CertificateValues are added first, then every X509Certificate element anywhere under the
		/// signature. Duplicates are skipped by Contains.
		/// </summary>
		private static List<PKCertificate> getCertificates(XmlElement signatureElement, XmlElement unsignedSignaturePropertiesElement, XmlNamespaceManager namespaceManager) {
			var certificateList = new List<PKCertificate>();
			foreach (var certificate in XadesQualifyingProperties.GetCertificateValues(unsignedSignaturePropertiesElement, namespaceManager)) {
				if (!certificateList.Contains(certificate))
					certificateList.Add(certificate);
			}
			foreach (XmlNode node in signatureElement.SelectNodes(string.Format(".//{0}", XmlNames.XmlDSig.X509Certificate), namespaceManager)) {
				PKCertificate certificate;
				try {
					certificate = PKCertificate.Decode(XmlUtil.FromBase64(node.InnerText));
				} catch (Exception ex) {
					// A malformed X509Certificate element is logged and skipped, so one bad entry
					// does not stop the constructor.
					Logger.Warning(ex, "Could not load X509Certificate element in the X509Data element");
					continue;
				}
				if (!certificateList.Contains(certificate))
					certificateList.Add(certificate);
			}
			return certificateList;
		}

		/// <summary>
		/// Each reference hashes the certificate with its own algorithm, and one match is enough. A
		/// null list throws, so callers check for null first.
		/// </summary>
		private static bool isCertificateInReferenceList(PKCertificate certificate, List<CertificateReference> references) {
			if (references == null)
				throw new ArgumentNullException();
			return references.Any(r => r.HashValue.ByteArraySequenceEqual(r.HashAlgorithm.ComputeHash(certificate.EncodedValue)));
		}

		/// <summary>
		/// Choosing the signing certificate: with references, the candidates are the certificates
		/// matching any reference, and ties are broken by excluding CA certificates. Without
		/// references, a lone certificate is chosen, else the only non-CA one. Example: leaf,
		/// intermediate and root with references to leaf and intermediate give the leaf. Any
		/// remaining ambiguity returns null and logs a warning.
		/// </summary>
		private static PKCertificate guessSigningCertificate(List<PKCertificate> certificateList, List<CertificateReference> certificateReferenceList) {
			if (certificateList.Count == 0)
				return null;

            if (certificateReferenceList != null && certificateReferenceList.ListAny()) {
				// use references to discover the best candidate
				var candidates = certificateList.FindAll(c => isCertificateInReferenceList(c, certificateReferenceList));
				// Certificates exist but none matches a reference, so no certificate is chosen
				// rather than one that the signed properties do not name.
				if (candidates.Count == 0) {
					return null;
				}

				if (candidates.Count == 1) {
					return candidates.First();
				}

				// more than one candidate, exclude CA certificates
				var filteredCandidates = candidates.FindAll(c => !c.IsCA);
				if (filteredCandidates.Count == 1)
					return filteredCandidates.First();

				Logger.Warning("Could not automatically detect the signing certificate");
				return null;
			} else {
				// no references to analyse, pick the only certificate that is not a CA
				if (certificateList.Count == 1)
					return certificateList.First();

				var filteredCandidates = certificateList.FindAll(c => !c.IsCA);
				if (filteredCandidates.Count == 1)
					return filteredCandidates.First();

				Logger.Warning("Could not automatically detect the signing certificate");
				return null;
			}
		}

		/// <summary>
		/// The explicit ICertificateStore members delegate to the memory store over the embedded
		/// certificates. This store is used during chain building because validateLayers passes
		/// this instance as CertificateStore.
		/// </summary>
		PKCertificate ICertificateStore.GetCertificate(Name subjectName, BigInteger serialNumber) {
			return _certificateStore.GetCertificate(subjectName, serialNumber);
		}

		PKCertificate ICertificateStore.GetCertificate(byte[] encoded) {
			return _certificateStore.GetCertificate(encoded);
		}

		List<PKCertificate> ICertificateStore.GetCertificates(Name subjectName) {
			return _certificateStore.GetCertificates(subjectName);
		}

		private CommitmentType commitmentType() {
			return getCommitmentType();
		}

		#endregion

	}

}
