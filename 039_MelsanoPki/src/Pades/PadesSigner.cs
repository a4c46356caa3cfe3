using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades.Valdeza;
using Melsano.Pki.Stores;
using Melsano.Pki.Util.Licensing;
using LicenseManager = Melsano.Pki.Util.Licensing.LicenseManager;

namespace Melsano.Pki.Pades
{
    /// <summary>
    /// Creates a PAdES-compliant signature.
    /// </summary>
    public class PadesSigner
    {
        /// <summary>
        /// The validation result of the signing certificate at the time of signing.
        /// </summary>
        public ValidationResults ValidationResults { get; private set; }

        private void MarkSetValidationResults(ValidationResults result)
        {
            this.ValidationResults = result;
        }

        /// <summary>
        /// The signing time taken when the signature elements are created.
        /// </summary>
        private DateTimeOffset m_dtSigningTime;

        /// <summary>
        /// The visual representation (obsolete form).
        /// </summary>
        private PadesVisualRepresentation m_visualRepresentation;

        /// <summary>
        /// The visual representation.
        /// </summary>
        private PadesVisualRepresentation2 m_visualRepresentation2;

        /// <summary>
        /// The PDF handler.
        /// </summary>
        private ValdezaPdfHandler pdfHandler;

        /// <summary>
        /// The estimated length of the CMS to be generated. This value is used when
        /// creating the signature dictionary. The higher this value, the greater the
        /// resulting PDF stream will be.
        /// </summary>
        private int m_iEstimatedCmsLength = 0;

        /// <summary>
        /// The data to sign, when doing signing in two steps.
        /// </summary>
        private byte[] m_toSignBytes;

        /// <summary>
        /// The data sent to SetPreComputedSignature.
        /// </summary>
        private PadesTransferData transferData;

        /// <summary>
        /// The certificate chosen in the first step or other eventual chosen certificate in the
        /// second step.
        /// </summary>
        private PKCertificate ToSignCertificate;

        /// <summary>
        /// The signing certificate decoded from the transfer data.
        /// </summary>
        private PKCertificate HashToSignCertificate;

        /// <summary>
        /// The certificate and key used in one step signing (if available).
        /// </summary>
        private PKCertificateWithKey CertificateToSign;

        /// <summary>
        /// Type of commitment of the signature (optional).
        /// </summary>
        private CommitmentType CommitmentType;

        /// <summary>
        /// Certificate store to be used when validating certificates (optional).
        /// </summary>
        private ICertificateStore CertificateStoreToUse;

        /// <summary>
        /// Attribute certificates to be included in the signature.
        /// </summary>
        private List<AttributeCertificate> attributeCertificates;

        /// <summary>
        /// The PadesPolicySpec that will be used to generate the signature.
        /// </summary>
        private PadesPolicySpec PadesPolicy;

        /// <summary>
        /// The policy mapper to generate/validate the signature (if any).
        /// </summary>
        private IPadesPolicyMapper PolicyMapper;

        /// <summary>
        /// String that identifies the signature reason (optional).
        /// </summary>
        private string SignatureReason;

        /// <summary>
        /// String that identifies the signature location (optional).
        /// </summary>
        private string SignatureLocation;

        /// <summary>
        /// String that identifies the signer name (optional).
        /// </summary>
        private string SignerName;

        /// <summary>
        /// Level of certification of the document this PDF Signer will create.
        /// </summary>
        private PadesCertificationLevel CertificationLevel;

        /// <summary>
        /// Timestamp requester used to generate timestamps (optional).
        /// </summary>
        private ITimestampRequester TimestampRequester;

        /// <summary>
        /// Name of the signature field (optional).
        /// </summary>
        private string SignatureFieldName;

        /// <summary>
        /// Precomputed pades content to sign, if signing in two steps.
        /// </summary>
        private byte[] PrecomputedSignature;

        private Action<CertificateValidationOptions> ConfigureCertificateValidationAction;

        private bool UseRandomAccessArrayMethodToSignPdf = false;

        /// <summary>
        /// Construct a new PadesSigner instance.
        /// </summary>
        public PadesSigner()
        {
            LicenseManager.Check(Features.Pades);
            pdfHandler = new ValdezaPdfHandler();
            attributeCertificates = new List<AttributeCertificate>();
            m_iEstimatedCmsLength = 0;
        }

        /// <summary>
        /// Sets the PDF to be signed, passed as a byte array.
        /// </summary>
        /// <param name="content">The byte array written into the stream.</param>
        public void SetPdfToSign(byte[] content)
        {
            pdfHandler.SetPdf(content, UseRandomAccessArrayMethodToSignPdf, false);
        }

        /// <summary>
        /// Sets the PDF to be signed, passed as the location of the file.
        /// </summary>
        /// <param name="path">The location of the file.</param>
        public void SetPdfToSign(string path)
        {
            SetPdfToSign(File.ReadAllBytes(path));
        }

        /// <summary>
        /// Sets the PDF to be signed, passed as a stream.
        /// </summary>
        /// <param name="stream">The stream to be written.</param>
        public void SetPdfToSign(Stream stream)
        {
            SetPdfToSign(InternalUtil.StreamToBytes(stream));
        }

        /// <summary>
        /// Sets whether the PDF to be signed is read with the random access array method.
        /// </summary>
        /// <param name="useRandomAccessMethod">True to use the random access array method; otherwise false.</param>
        public void SetUseRandomAccessArrayMethod(bool useRandomAccessMethod)
        {
            this.UseRandomAccessArrayMethodToSignPdf = useRandomAccessMethod;
        }

        /// <summary>
        /// Set the signing certificate to be used in the signature operation.
        /// </summary>
        /// <param name="certificate">the signing certificate.</param>
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
        public void SetSigningCertificate(PKCertificate certificate)
        {
            this.ToSignCertificate = certificate;
        }

        public void SetSigningCertificate(PKCertificateWithKey certificate)
        {
            this.CertificateToSign = certificate;
            this.ToSignCertificate = this.CertificateToSign.Certificate;
        }

        public void SetCommitmentType(CommitmentType commitmentType)
        {
            this.CommitmentType = commitmentType;
        }

        public void SetCertificateStore(ICertificateStore certStore)
        {
            this.CertificateStoreToUse = certStore;
        }

        [Obsolete("Use SetVisualRepresentation(PadesVisualSignature2 visualRepresentation) instead")]
        public void SetVisualRepresentation(PadesVisualRepresentation visualRepresentation)
        {
            m_visualRepresentation = visualRepresentation;
        }

        public void SetVisualRepresentation(PadesVisualRepresentation2 visualRepresentation)
        {
            m_visualRepresentation2 = visualRepresentation;
        }

        /// <summary>
        /// Adds a custom metadata key/value pair to the PDF metadata (document information dictionary).
        /// </summary>
        /// <param name="key">The metadata entry key.</param>
        /// <param name="value">The metadata entry value.</param>
        public void AddMetadata(string key, string value)
        {
            pdfHandler.AddMetadata(key, value);
        }

        public void AddAttributeCertificate(AttributeCertificate attributeCertificate)
        {
            if (attributeCertificates == null)
                attributeCertificates = new List<AttributeCertificate>();
            attributeCertificates.Add(attributeCertificate);
        }

        public void SetCertificationLevel(PadesCertificationLevel certLevel)
        {
            CertificationLevel = certLevel;
        }

        public void SetTimestampRequester(ITimestampRequester tsRequester)
        {
            TimestampRequester = tsRequester;
        }

        public void SetReason(string reason)
        {
            SignatureReason = reason;
        }

        public void SetLocation(string location)
        {
            SignatureLocation = location;
        }

        public void SetSignerName(string name)
        {
            SignerName = name;
        }

        /// <param name="name">Name of the signature field.</param>
        public void SetCustomSignatureFieldName(string name)
        {
            pdfHandler.SetSignatureFieldName(name);
        }

        public void SetPolicy(PadesPolicySpec policy)
        {
            PadesPolicy = policy;
        }

        public void SetPolicy(IPadesPolicyMapper mapper)
        {
            PolicyMapper = mapper;
        }

        public void SetCertificateValidationConfigurator(Action<CertificateValidationOptions> configureCertificateValidation)
        {
            ConfigureCertificateValidationAction = configureCertificateValidation;
        }

        public void SetPreComputedSignature(byte[] signature, byte[] padesTransferData)
        {
            try
            {
                transferData = PadesTransferData.GetInstance(padesTransferData);
            }
            catch (Exception ex)
            {
                throw new Exception(t.A(1625927913), ex);
            }

            this.PrecomputedSignature = signature;
            // In the second step the CMS length comes from the transfer data, so
            // getEstimatedCmsLength returns the first step's value and the dummy CMS regenerated
            // here has the same length and bytes as the one embedded in the PDF.
            this.m_iEstimatedCmsLength = transferData.CmsLength;
            this.SignatureFieldName = transferData.SignatureFieldName;
            if (transferData.CertificationLevel != null)
            {
                CertificationLevel = transferData.CertificationLevel.Value;
            }
        }
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member

        public void ComputeSignature()
        {
            verifyParameters(computingSignature: true);
            if (PrecomputedSignature != null && transferData != null)
            {
                byte[] cmsPades = null;

                using (SegmentedMemoryBuffer mem = transferData.GetRangeStream())
                {
                    var cw = new CadesSigner();
                    cw.SetEncapsulatedContent(false);
                    cw.SetSigningCertificate(ToSignCertificate);
                    cw.SetTimestampRequester(TimestampRequester);
                    cw.AddAttributeCertificate(attributeCertificates);
                    cw.SetCommitmentType(CommitmentType);
                    cw.SetPolicy(PadesPolicy.GetSignerCadesPolicy());
                    cw.SetDataToSign(mem);
                    cw.SetPrecomputedSignature(PrecomputedSignature, transferData.ToSignBytes);
                    cw.SetCertificateValidationConfigurator(ConfigureCertificateValidationAction);
                    cw.ComputeSignature();
                    cmsPades = cw.GetSignature();
                    MarkSetValidationResults(cw.ValidationResults);
                }

                // The real CMS overwrites the dummy CMS in place inside the first-step PDF bytes,
                // so the byte range and its digest stay as they were when the to-sign bytes were
                // produced.
                m_pdfContent = replaceDummySignature(transferData.DummyPadesContent, cmsPades);
            }
            else
            {
                // One-step path: createCms needs a certificate with a key; it builds the signature
                // elements, digests the byte range and signs in a single pass.
                pdfHandler.Finalize(createCms());
            }

            // LTV runs after signing because updateDss reopens the signed output; verifyParameters
            // may have switched EnableLtv on when the document already carries a DSS.
            if (PadesPolicy.SignerSpecs.AttributeGeneration.EnableLtv)
            {
                updateDss();
            }

            // The handler is disposed here, so an instance supports only one ComputeSignature
            // call.
            pdfHandler.Dispose();
        }

        private byte[] getPadesTransferData()
        {
            //Here we generate the dummy cms to keep the padesContent length bigger enough for the signature later.
            //we use a seed from the related cert serial number (in case the user SigningCertificate is not set yet)
            //so that the dummy cms will be replaced inside the Pdf file regardless of the data signed (cms).
            pdfHandler.Finalize(genDummyCMS());

            // The byte range is read after the dummy CMS is written so it describes the final
            // layout that the second step patches.
            var currentByteRange = pdfHandler.GetCurrentByteRange();
            
            using (var stream = pdfHandler.GetSignedPdfStream())
            {
                // The transfer data carries everything the second step needs without the original
                // PDF: the certificate, field name, dummy-signed PDF, CMS length, to-sign bytes,
                // certification level, byte range and DSS flag.
                var transferData = new PadesTransferData(null, ToSignCertificate.EncodedValue, pdfHandler.GetSignatureFieldName(), stream, getEstimatedCmsLength(), m_toSignBytes, CertificationLevel, currentByteRange, pdfHandler.HasDss());
                return transferData.Encode();
            }
        }

        /// <summary>
        /// Returns the resulting content (pdf file) with the generated signature.
        /// </summary>
        /// <returns>the pdf file bytes.</returns>
        public byte[] GetPadesSignature()
        {
            // After the two-step path or updateDss, m_pdfContent already holds the result;
            // otherwise it is read from the handler once and cached.
            if (m_pdfContent == null)
                m_pdfContent = pdfHandler.GetSignedPdfStream().ToArray();

            return m_pdfContent;
        }

        private byte[] m_pdfContent = null;

        /// <summary>
        /// Return the bytes to be signed in a two-step PAdES signature process.
        /// </summary>
        public byte[] GetToSignBytes(out SignatureAlgorithm signatureAlgorithm, out byte[] transferData)
        {
            verifyParameters(computingSignature: false);
            // The to-sign bytes are computed once per instance; on a repeat call only the
            // algorithm is reread from the policy, which may be null if the policy lists none.
            if (m_toSignBytes == null)
            {
                CadesPolicySpec cadesPolicy = PadesPolicy.GetSignerCadesPolicy();
                // This takes the first digest algorithm of the PAdES policy, while createCms takes
                // the first of the derived CAdES policy; both must agree for one-step and two-step
                // output to match.
                DigestAlgorithm digestAlgorithm = PadesPolicy.DigestAlgorithms.First();
                var cw = new CadesSigner();
                cw.SetEncapsulatedContent(false);
                cw.SetSigningCertificate(ToSignCertificate);
                cw.SetTimestampRequester(TimestampRequester);
                cw.AddAttributeCertificate(attributeCertificates);
                cw.SetCommitmentType(CommitmentType);
                cw.SetPolicy(cadesPolicy);
                cw.SetDataDigestToSign(digestAlgorithm, getRangeDigest(digestAlgorithm));
                cw.SetCertificateValidationConfigurator(ConfigureCertificateValidationAction);
                m_toSignBytes = cw.GenerateToSignBytes(out signatureAlgorithm);
            }
            else
            {
                signatureAlgorithm = PadesPolicy.SignatureAlgorithms.ListFirstOrDefault();
            }

            transferData = getPadesTransferData();
            // The handler is disposed after the transfer data is built, so GetToSignBytes ends
            // this instance's use of the PDF; the second step runs on a new signer fed by
            // SetPreComputedSignature.
            pdfHandler.Dispose();
            return m_toSignBytes;
        }

        /// <summary>
        /// Create an empty signature dictionary and other eventual objects 
        /// such as signature fields, annotations, etc.
        /// </summary>
        private void createSignatureElements()
        {
            // One timestamp feeds both the M entry and the visible appearance so they show the
            // same signing time.
            m_dtSigningTime = PkiTimeProvider.Now;
            pdfHandler.CreateSignatureDictionary(PadesPolicy.SignerSpecs.AttributeGeneration.Filter, PadesPolicy.SignerSpecs.AttributeGeneration.SubFilter);
            pdfHandler.SetDeveloperExtensions(PadesPolicy.Extensions);

            pdfHandler.SetCertificationLevel(CertificationLevel);

            if (PadesPolicy.SignerSpecs.AttributeGeneration.IncludeSigningDateM)
                pdfHandler.SetSigningDateM(m_dtSigningTime);

            if (SignatureReason != null)
                pdfHandler.SetSigningReason(SignatureReason);

            if (SignatureLocation != null)
                pdfHandler.SetSigningLocation(SignatureLocation);

            if (SignerName != null)
                pdfHandler.SetSignerName(SignerName);

            if (m_visualRepresentation2 != null || m_visualRepresentation != null)
            {
                if (!pdfHandler.CanHandleVisualRepresentation)
                    throw new Exception(t.A(1625927898));

                // The obsolete representation is converted only when no newer one was set, so the
                // newer form wins when both are given.
                if (m_visualRepresentation2 == null)
                    m_visualRepresentation2 = m_visualRepresentation.ToPadesVisualRepresentation2();
            }

            // Called even with a null representation, letting the handler decide how an invisible
            // signature is laid out.
            pdfHandler.SetVisibleSignature(m_visualRepresentation2, m_dtSigningTime);
        }

        private byte[] replaceDummySignature(byte[] pdfContent, byte[] cmsPades)
        {
            Encoding privEncoding = InternalUtil.GetEncoding(1252);
            // Both CMS values are turned into strings with the same format so their lengths
            // compare in the units the PDF holds; the dummy text is the search key for the
            // placeholder.
            string dummyCmsAsString = string.Join(string.Empty, genDummyCMS().Select(x => x.ToString(t.A(1625927904))));
            string cmsPadesAsFormattedString = string.Join(string.Empty, (cmsPades).Select(x => x.ToString(t.A(1625927904))));

            // The real CMS must fit in the reserved space; a longer one would overrun the bytes
            // outside the signed range.
            if (cmsPadesAsFormattedString.Length > dummyCmsAsString.Length)
            {
                throw new Exception(t.A(1625927780));
            }

            // Padding with '0' keeps the written length equal to the placeholder, so no offset in
            // the byte range moves.
            cmsPadesAsFormattedString = cmsPadesAsFormattedString.PadRight(dummyCmsAsString.Length, '0');

            byte[] dummySignBytes = privEncoding.GetBytes(dummyCmsAsString);
            byte[] signBytes = privEncoding.GetBytes(cmsPadesAsFormattedString);

            // Only the first match is replaced; the seeded dummy bytes are assumed to occur once
            // in the file.
            int dummySignatureIndex = InternalUtil.IndexOf(pdfContent, 0, dummySignBytes, true);
            if (dummySignatureIndex < 0)
            {
                throw new Exception(t.A(1625927765));
            }

            Array.Copy(signBytes, 0, pdfContent, dummySignatureIndex, signBytes.Length);
            return pdfContent;
        }

        /// <summary>
        /// Generates a random cms based on a seeded pseudo-random generator.
        /// At the end, a dummy cms that looks real will be returned.
        /// This dummy signature is useful when trying to estimate the signature length
        /// without the real certificate being available.
        /// </summary>
        /// <returns>The generated CMS.</returns>
        private byte[] genDummyCMS()
        {
            //The certificate to sign or the certificate from transferData, supposing that each signing cert has an unique serial number.
            var random = new Random((this.HashToSignCertificate ?? ToSignCertificate).SerialNumber.ToBCBigInteger().IntValue);
            // The dummy has exactly the estimated CMS length, which fixes the size of the space
            // reserved in the signature dictionary.
            byte[] dummySign = new byte[getEstimatedCmsLength()];
            random.NextBytes(dummySign);
            return dummySign;
        }

        private byte[] createCms()
        {
            // One-step signing needs a private key; a certificate alone only supports the two-step
            // flow.
            if (CertificateToSign == null)
                throw new Exception(t.A(1625928076));

            CadesPolicySpec cadesPolicy = PadesPolicy.GetSignerCadesPolicy();
            DigestAlgorithm digestAlgorithm = cadesPolicy.DigestAlgorithms.First();
            var cw = new CadesSigner();
            cw.SetEncapsulatedContent(false);
            cw.SetSigningCertificate(CertificateToSign);
            cw.SetTimestampRequester(TimestampRequester);
            cw.AddAttributeCertificate(attributeCertificates);
            cw.SetCommitmentType(CommitmentType);
            cw.SetPolicy(cadesPolicy);
            cw.SetDataDigestToSign(digestAlgorithm, getRangeDigest(digestAlgorithm));
            cw.SetCertificateValidationConfigurator(ConfigureCertificateValidationAction);
            cw.ComputeSignature();
            MarkSetValidationResults(cw.ValidationResults);

            return cw.GetSignature();
        }

        private bool signValuesCreated = false;
        private byte[] rangeDigest = null;

        private byte[] getRangeDigest(DigestAlgorithm digestAlgorithm)
        {
            // The signature dictionary must exist before the byte range is generated, and it must
            // be created only once or a second dictionary and a new signing time would be added.
            if (!signValuesCreated)
                createSignatureElements();
            signValuesCreated = true;

            // The digest is cached because the byte range is fixed once the placeholder length is
            // chosen; a different algorithm on a later call still gets the first digest.
            if (rangeDigest == null)
            {
                Stream stream = pdfHandler.GenarateRangeStream(getEstimatedCmsLength());
                rangeDigest = digestAlgorithm.ComputeHash(stream);
            }
            return rangeDigest;
        }

        /// <summary>
        /// Verifies the inputted parameters and their consistency.
        /// </summary>
        public void VerifyParameters(bool computingSignature = false)
        {
            verifyParameters(computingSignature: computingSignature);
        }

        private void verifyParameters(bool computingSignature = false)
        {
            LicenseManager.Check(Features.Pades);

            if (ToSignCertificate == null && transferData == null)
                throw new Exception(t.A(1625928154));
            if (transferData != null)
            {
                // In the second step the certificate is decoded from the transfer data, with the
                // store when one is set; an explicitly set certificate still takes precedence for
                // ToSignCertificate.
                HashToSignCertificate = HashToSignCertificate ?? 
                        (CertificateStoreToUse == null ? 
                            PKCertificate.Decode(transferData.Certificate) : PKCertificate.Decode(transferData.Certificate, CertificateStoreToUse));
                ToSignCertificate = ToSignCertificate ?? HashToSignCertificate;
            }

            if (PadesPolicy == null)
            {
                if (PolicyMapper == null)
                    throw new Exception(t.A(1625927937)); // A signature policy must be set.
                // The mapper picks a policy from the certificate, so this must run after the
                // certificate is resolved.
                PadesPolicy = PolicyMapper.GetPolicy(ToSignCertificate);
            }

            // a timestamp requester is required when the policy demands a signature timestamp
            if (computingSignature &&
                TimestampRequester == null &&
                PadesPolicy.SignerSpecs.AttributeGeneration.CmsSignatureTimestamp == GenerationRequirementLevels.Must)
            {
                throw new InvalidOperationException(t.A(1625928053));
            }

            if (!PadesPolicy.SignerSpecs.AttributeGeneration.EnableLtv)
            {
                // For ICP-Brasil policies, a DSS already present in the document switches LTV on,
                // which changes the policy object for later steps.
                if (PadesPolicy.SignerSpecs.PolicyOid?.StartsWith(Oids.IcpBrasil.Prefix) ?? false)
                {
                    //We check the dss flag of either a PadesTransferData object used for
                    //a two-step signing process or the actual pdf being signed later.
                    if ((transferData != null) ? transferData.HasDss : pdfHandler.HasDss())
                    {
                        PadesPolicy.SignerSpecs.AttributeGeneration.EnableLtv = true;
                    }
                }
            }

            if (ConfigureCertificateValidationAction != null)
            {
                CertificateValidationOptions certValOpts = new CertificateValidationOptions(PadesPolicy);
                ConfigureCertificateValidationAction(certValOpts);
                // LTV data comes from issuer and revocation validation, so disabling either while
                // LTV is on is rejected before any signing work.
                if (!certValOpts.ValidateIssuer || !certValOpts.ValidateRevocationStatus)
                {
                    if (PadesPolicy.SignerSpecs.AttributeGeneration.EnableLtv)
                        throw new InvalidOperationException(t.A(1625928342));
                }
            }

            // A commitment type without a policy OID is reported as a forbidden attribute; it
            // throws only if the policy's validation levels make that failure an error.
            if (string.IsNullOrEmpty(PadesPolicy.SignerSpecs.PolicyOid) && CommitmentType != null)
            {
                var results = new ValidationResults();
                results.AddFailure(new ValidationItem(ValidationItemTypes.ForbiddenSignedAttributePresent, t.A(1625929326)), PadesPolicy.ValidationLevels);
                if (!results.IsValid)
                {
                    MarkSetValidationResults(results);
                    throw new ValidationException(results);
                }
            }
        }

        /// <summary>
        /// It returns the estimated length of the CMS in a detached mode.
        /// </summary>
        private int getEstimatedCmsLength()
        {
            // A length from the transfer data or an earlier call is reused, so both steps reserve
            // the same space.
            if (this.m_iEstimatedCmsLength > 0)
                return m_iEstimatedCmsLength;

            // Example: one 1,500-byte attribute certificate with a timestamp that is not Never
            // gives 8192 + 1500 + 5120 = 14812 bytes.
            double length = 8 * 1024; // MAGIC: 8 KiB

            this.attributeCertificates.ForEach(attributeCertificate =>
            {
                length += attributeCertificate.EncodedValue.Length;
            });

            if (PadesPolicy.SignerSpecs.AttributeGeneration.CmsSignatureTimestamp != GenerationRequirementLevels.Never)
                length += 5 * 1024; // MAGIC: 5 KiB for the timestamp entities.

            m_iEstimatedCmsLength = (int) length;

            return m_iEstimatedCmsLength;
        }

        private void updateDss()
        {
            // A certification that forbids changes rules out adding a DSS revision, from this
            // signer's setting or the last signer's level.
            if (CertificationLevel == PadesCertificationLevel.CertifiedNoChangesAllowed)
                return;

            try
            {
                byte[] pdfBytes = GetPadesSignature();
                PadesSignature pdf = PadesSignature.Open(pdfBytes);

                if (!pdf.Signers.ListAny())
                    throw new Exception(t.A(1625928209)); // The provided PDF is unsigned, cannot update its DSS

                if (pdf.Signers.Last().CertificationLevel == PadesCertificationLevel.CertifiedNoChangesAllowed)
                    return;

                // The last signature of the document must have been made with the signing certificate.
                if (!ToSignCertificate.Equals(pdf.Signers.Last().Signer.SigningCertificate))
                {
                    PKCertificate diffCert = pdf.Signers.Last().Signer.SigningCertificate;
                    throw new Exception(t.A(1625928310) + diffCert.SubjectDisplayName + t.A(1625985840) + Convert.ToBase64String(diffCert.ThumbprintSHA256) +
                            t.A(1625928625) + ToSignCertificate.SubjectDisplayName + t.A(1625985840) + Convert.ToBase64String(ToSignCertificate.ThumbprintSHA256) +
                            t.A(1626056068));
                }

                CertificateValidationOptions certVal = new CertificateValidationOptions(PadesPolicy) { ValidationLevels = PadesPolicy.ValidationLevels, CertificateStore = CertificateStoreToUse };
                ConfigureCertificateValidationAction?.Invoke(certVal);
                ValidationResults results = ToSignCertificate.Validate(certVal);
                MarkSetValidationResults(results);
                if (!results.IsValid)
                    throw new ValidationException(results);

                var dssEntries = new List<DssEntry>
                {
                    new DssEntry(pdf.Signers.Last().SignatureFieldName, ToSignCertificate, results)
                    {
                        VriCustomEntries = PadesPolicy.SignerSpecs.AttributeGeneration.ExtraVriEntries
                    }
                };

                // Timestamp certificate data is added only when the policy allows a timestamp and
                // the signature actually carries one.
                if (PadesPolicy.SignerSpecs.AttributeGeneration.CmsSignatureTimestamp != GenerationRequirementLevels.Never &&
                    pdf.Signers.Last().Signer.SignatureTimeStamps.ListAny())
                {
                    PKCertificate signingCert = pdf.Signers.Last().Signer.SignatureTimeStamps.First().Signers.First().SigningCertificate;
                    CertificateValidationOptions certValTimestamp = new CertificateValidationOptions(PadesPolicy.SignerSpecs.CmsSignatureTimestampPolicy) { ValidationLevels = PadesPolicy.SignerSpecs.CmsSignatureTimestampPolicy.ValidationLevels, CertificateStore = CertificateStoreToUse };
                    ConfigureCertificateValidationAction?.Invoke(certValTimestamp);
                    ValidationResults resultsTimestamp = signingCert.Validate(certValTimestamp);
                    dssEntries.Add(new DssEntry(null, signingCert, resultsTimestamp)
                    {
                        CmsSignedData = pdf.Signers.Last().Signer.SignatureTimeStamps.First().EncodedValue
                    });
                }

                // With a document timestamp the DSS is written by the timestamper and the method
                // returns; on failure under Should it logs and falls back to a plain DSS update,
                // while under Must the error propagates.
                if (PadesPolicy.SignerSpecs.AttributeGeneration.DocumentTimestamp != GenerationRequirementLevels.Never)
                {
                    try
                    {
                        // create the standard timestamper 
                        var timestamper = new PadesTimestamper();
                        timestamper.SetPdf(pdfBytes);
                        timestamper.SetPolicy(PadesPolicy);
                        timestamper.SetTimestampRequester(TimestampRequester);
                        timestamper.AddDssEntry(dssEntries);
                        timestamper.Stamp();
                        m_pdfContent = timestamper.GetStampedSignature();
                        return;
                    }
                    catch (Exception ex) when (PadesPolicy.SignerSpecs.AttributeGeneration.DocumentTimestamp == GenerationRequirementLevels.Should)
                    {
                        Logger.Warning(ex, t.A(1625928587));
                    }
                }

                // add the entries to the DSS without a document timestamp
                var valdezaPdfHandler = new ValdezaPdfHandler();
                valdezaPdfHandler.SetPdf(pdfBytes, false, false);
                valdezaPdfHandler.OpenStamper();
                valdezaPdfHandler.AddToDss(dssEntries);
                valdezaPdfHandler.CloseStamper();
                m_pdfContent = valdezaPdfHandler.GetStampedPdf();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, t.A(1625928697));
                throw;
            }
        }
    }
}
