/*
 * Signs a file on the server with a certificate whose private key the signer library can use,
 * choosing the container from the MIME type. A PDF gets a PAdES signature, with an optional
 * visible mark. An XML file gets a signature from createXmlSigner. Any other file, or any file
 * when CAdES is forced, gets a CAdES signature from createCadesSigner. Every branch fills the same
 * CompletedFileSignatureDto with the signed bytes and keeps the raw value of the signature just
 * added, and the known library failures are logged and rethrown as API errors carrying the site's
 * error codes.
 */
using Melsano.Commons.TrustArbitrator;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.Pki.Xml;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using System.Security.Cryptography;

namespace Melsano.Signer.Site.Services
{
    /// <summary>
    /// Signatures the server computes itself, with a certificate whose key it holds (the electronic signature
    /// certificate, an HSM or cloud certificate): PAdES for PDFs, XAdES for XML, CAdES otherwise (or when forced).
    /// </summary>
    public partial class SignatureService
    {
        /// <summary>
        /// Returns the signed file as a new MemoryStream built from the signer's output, so the
        /// input stream is never written to. Each branch reads the whole input (SeekBegin for PDF,
        /// ToArray otherwise), so the stream's position on entry does not matter.
        /// </summary>
        public async Task<CompletedFileSignatureDto> SignFileWithCertificateAsync(
            MemoryStream file,
            string mimeType,
            bool isFirstSignature,
            DocumentMarkDto signatureMark,
            PKCertificateWithKey certificate,
            User user,
            int? userTimeZoneOffset = null,
            bool isElectronic = false,
            SignatureImage signatureImage = null,
            int? numberOfExtraPagesToNotarize = null,
            Guid? docId = null,
            Guid? flowActionId = null,
            string flowActionTitle = null,
            bool? forceCadesSignature = null,
            bool noChangesAfterSignature = false,
            bool useInfoFromCertificateInMark = false,
            Subscription subscription = null,
            NotaryTypes? notaryType = null,
            SignatureImageUploadModel signatureImageUpload = null,
            SignatureTypes signatureType = SignatureTypes.Unknown,
            Guid? securityContextId = null,
            bool? timestampEnabled = null)
        {
            // Resolved once per call and handed to the basic PAdES policy and to the XML and CAdES
            // signers; an electronic PDF signature uses electronicPadesPolicySpec instead, so the
            // arbitrator goes unused there.
            var trustArbitrator = await getTrustArbitratorAsync(signatureType, securityContextId);
            var pkCert = certificate.Certificate;
            // An electronic signature sealed with the site's certificate names its flow action and signer in its
            // field name (PDF) or data object format (XML), which is how the signature lists find it again.
            var fieldName = isElectronic && flowActionId != null && user != null
                ? CustomSignatureFieldNameDto.CreateElectronicSelfSignedCertificate(flowActionId.Value, user.Id).ToString()
                : null;

            // Certificate, field name and electronic type are known before signing; SignedFile and
            // SignatureHash are set only when signing succeeds, so a thrown exception never
            // returns a half-filled result.
            var completed = new CompletedFileSignatureDto
            {
                Certificate = pkCert,
                SignatureFieldName = fieldName,
                ElectronicSignatureType = isElectronic ? ElectronicSignatureTypes.SelfSigned : null,
            };
            // Assigned in every branch of the try; each catch below throws, so it is always set
            // when the hash is computed.
            byte[] signatureValue;
            try
            {
                // Only an explicit true forces CAdES (null and false behave alike), and the MIME
                // type comparison is exact and case-sensitive.
                if (forceCadesSignature != true && mimeType == "application/pdf")
                {
                    PadesVisualRepresentation2 visualRepresentation = null;
                    // Only the first element of the tuple is used here; automatic positioning of
                    // the mark is turned off whenever noChangesAfterSignature is set.
                    var (shouldIncludeVisualRepresentation, _, _) = await resolveVisualRepresentationAsync(signatureMark, disableAutomaticSignaturePositioning: noChangesAfterSignature, subscription?.Id);
                    // A notarized signing (notaryType set) never gets a visual representation from
                    // this method, even when the mark asks for one.
                    if (shouldIncludeVisualRepresentation && notaryType == null)
                    {
                        // With the certificate's data in the mark, the signer is named and identified as the certificate says;
                        // else as the user's account does.
                        var identifierType = useInfoFromCertificateInMark || user == null ? identifierHandlerProvider.InferTypeFromCertificate(pkCert) : user.GetRequiredDefaultIdentifier().Type;
                        // A null user always takes the certificate path in these three lines, even
                        // when useInfoFromCertificateInMark is false, so user is never
                        // dereferenced when missing.
                        var identifierHandler = identifierHandlerProvider.GetHandlerOfType(identifierType);
                        var (companyIdentifier, companyName) = identifierHandler.GetCompanyInfoFromPkCertificate(pkCert);
                        // From the certificate, the name is PkiBrazil's Responsavel when present
                        // and the subject display name otherwise.
                        var name = useInfoFromCertificateInMark || user == null ? pkCert.PkiBrazil?.Responsavel ?? pkCert.SubjectDisplayName : user.Name;
                        var identifier = new IdentifierDto(useInfoFromCertificateInMark || user == null ? identifierHandler.GetIdentifierFromPkCertificate(pkCert) : user.Identifier, identifierType, false);
                        // The certificate's issuer display name is passed in as the issuer the
                        // mark shows.
                        visualRepresentation = await GetSignatureVisualRepresentationAsync(file, signatureMark, name, identifier, pkCert.IssuerDisplayName, signatureImage, userTimeZoneOffset, user,
                            numberOfExtraPagesToNotarize, isElectronic, title: flowActionTitle, companyName: companyName, companyIdentifier: companyIdentifier, subscriptionId: subscription?.Id, signatureImageUpload: signatureImageUpload);
                    }

                    // Every setting must be applied before ComputeSignature; the optional ones are
                    // applied only when their inputs are present.
                    var signer = new PadesSigner();
                    signer.SetPdfToSign(file.SeekBegin());
                    signer.SetSigningCertificate(certificate);
                    signer.SetPolicy(isElectronic ? electronicPadesPolicySpec : PadesPolicySpec.GetBasic(trustArbitrator));
                    if (visualRepresentation != null)
                        signer.SetVisualRepresentation(visualRepresentation);
                    if (!string.IsNullOrEmpty(flowActionTitle))
                        signer.SetReason(flowActionTitle);
                    if (fieldName != null)
                        signer.SetCustomSignatureFieldName(fieldName);
                    if (noChangesAfterSignature)
                        signer.SetCertificationLevel(PadesCertificationLevel.CertifiedNoChangesAllowed);
                    // A per-call value overrides configuration: null falls back to
                    // timestamperConfig.Enabled, while an explicit false omits the timestamp even
                    // when one is configured.
                    if (timestampEnabled ?? timestamperConfig.Enabled)
                        signer.SetTimestampRequester(timestampRequesterFactory.Create());
                    signer.ComputeSignature();

                    var signed = signer.GetPadesSignature();
                    // The signed PDF is reopened and the last signer is taken as the one just
                    // computed; its signature value feeds the hash.
                    signatureValue = PadesSignature.Open(signed).Signers.Last().Signer.SignatureValue;
                    completed.SignedFile = new MemoryStream(signed);
                }
                else if (forceCadesSignature != true && Melsano.Signer.Site.Classes.Constants.MimeTypes.Xml.Contains(mimeType))
                {
                    // XAdES options are looked up only when a flow action is given, and are handed
                    // on only when their type is XmlElement; any other type passes null.
                    var xadesOptions = flowActionId != null ? await xadesOptionsRepository.SelectByFlowActionIdAsync(flowActionId.Value) : null;
                    var signer = createXmlSigner(file.ToArray(), xadesOptions?.SignatureType == XadesSignatureTypes.XmlElement ? xadesOptions : null, trustArbitrator, timestampEnabled);
                    signer.SetSigningCertificate(certificate);
                    if (fieldName != null)
                        signer.SetDataObjectFormat(fieldName);
                    signer.ComputeSignature();

                    var signed = signer.GetSignedXml();
                    // The signed XML is parsed again and its last signature element is taken as
                    // the new one.
                    signatureValue = new XmlSignatureLocator(signed).GetSignatures().Last().SignatureValue;
                    completed.SignedFile = new MemoryStream(signed);
                }
                else
                {
                    // Receives the raw bytes, isFirstSignature and the certificate along with the
                    // arbitrator and timestamp choice.
                    var signer = createCadesSigner(file.ToArray(), isFirstSignature, pkCert, trustArbitrator, timestampEnabled);
                    signer.SetSigningCertificate(certificate);
                    signer.ComputeSignature();

                    var signed = signer.GetSignature();
                    // The encoded CAdES output is reopened and its last signer's value is taken as
                    // the new signature's.
                    signatureValue = CadesSignature.Open(signed).Signers.Last().SignatureValue;
                    completed.SignedFile = new MemoryStream(signed);
                }
            }
            catch (ValidationException vex)
            {
                // Logged first; tryThrowCustomValidationException may throw its own API error, and
                // if it returns, the original exception is rethrown with its stack intact.
                logger.LogWarning(EventIds.ValidationFailed, vex, "A validation failed while signing with a certificate");
                tryThrowCustomValidationException(vex);
                throw;
            }
            catch (TimestampException)
            {
                // The timestamp failure is replaced by an API error and is not logged.
                throw exception.Api(ErrorCodes.TimestampCannotBeCreated);
            }
            catch (Exception ex) when (ex is Melsano.Pki.InvalidPdfException || ex is iTextSharp.text.exceptions.InvalidPdfException || ex.IsAppendModeRequiresRecoveredPdfException())
            {
                // Invalid-PDF errors from both PDF libraries, plus the append-mode failure that
                // needs a recovered PDF, all end as the same InvalidPdf code.
                logger.LogWarning(ex, "Invalid PDF while signing with a certificate");
                throw exception.Api(ErrorCodes.InvalidPdf);
            }
            catch (Exception ex) when (ex is PasswordProtectedPdfException || ex is iTextSharp.text.exceptions.BadPasswordException)
            {
                // Password errors from either library map to one code and are not logged.
                throw exception.Api(ErrorCodes.PdfIsPasswordProtected);
            }

            // The signature's hash is what a flow action keeps (SignatureHash) to know its signature among the file's.
            completed.SignatureHash = Convert.ToBase64String(SHA256.HashData(signatureValue));
            // Holds the certificate, the optional field name and electronic type, the signed file
            // and the Base64 SHA-256 of the new signature's value.
            return completed;
        }
    }
}
