/*
 * Completes two-step digital signatures and reads the signers back out of signed files.
 * CompleteSignatureAsync picks PAdES, XAdES or CAdES completion by MIME type. Each completion
 * loads the transfer data stored in blob storage, adds the signer's precomputed signature and
 * returns the signed content together with the callback argument. Library exceptions become API
 * error codes, and validation failures become an unsuccessful response. The reading side hands
 * parsing to getSignersAsync, then links signers to flow actions and evidences by field name,
 * certificate thumbprint, signature hash or closest signing time, and validates large files in
 * bounded rounds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Text.RegularExpressions;
using Melsano.Signer.Api;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using iTextSharp.text.pdf;
using iTextSharp.text.exceptions;
using System.Threading.Tasks;
using Melsano.Signer.Site.Services.WorkingFiles;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Business;
using Melsano.Commons.TrustArbitrator;
using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Pki.Xml;
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Site.Configuration;
using Hangfire.States;
using System.Security.Cryptography.X509Certificates;
using JsonSerializer = System.Text.Json.JsonSerializer;
using JsonNamingPolicy = System.Text.Json.JsonNamingPolicy;
using BadPasswordException = iTextSharp.text.pdf.BadPasswordException;

namespace Melsano.Signer.Site.Services
{
    public partial class SignatureService
    {
        /// <summary>
        /// Routing: a PDF goes to PAdES, and if a signedFile is supplied that file is used as it
        /// is. A MIME type listed in the XML constants goes to XAdES. Any other type, or
        /// forceCadesSignature, goes to CAdES. The second tuple item carries the signed content and
        /// is null when validation fails.
        /// </summary>
        public async Task<(CompleteSignatureResponse, CompleteSignatureResponseDto)> CompleteSignatureAsync(
            SignatureCallbackArgument data,
            Byte[] signature,
            String mimeType,
            Boolean forceCadesSignature = false,
            Subscription subscription = null,
            SignatureTypes signatureType = SignatureTypes.Undefined,
            Guid? securityContextId = null,
            Boolean? timestampEnabled = null,
            MemoryStream signedFile = null)
        {
            CompleteSignatureResponseDto completeSignatureDto = null;
            // Resolved before the try block, so failures while getting the trust arbitrator
            // propagate unmapped.
            var trustArbitrator = await getTrustArbitratorAsync(signatureType, securityContextId);
            try
            {
                // An exact string comparison, so a MIME type with parameters or different casing
                // is not treated as PDF and falls through to the later branches.
                if (!forceCadesSignature && mimeType == "application/pdf")
                {
                    // A supplied signedFile skips the trust arbitrator, transfer data and
                    // timestamp settings entirely.
                    if (signedFile == null)
                    {
                        completeSignatureDto = await completePadesSignatureAsync(signature, data, subscription, trustArbitrator, timestampEnabled);
                    }
                    else
                    {
                        completeSignatureDto = await completePadesSignatureFromFileAsync(signedFile, data);
                    }
                }
                else if (!forceCadesSignature && Melsano.Signer.Site.Classes.Constants.MimeTypes.Xml.Contains(mimeType))
                {
                    completeSignatureDto = await completeXadesSignatureAsync(signature, data, subscription, trustArbitrator, timestampEnabled);
                }
                else
                {
                    completeSignatureDto = await completeCadesSignatureAsync(signature, data, subscription, trustArbitrator, timestampEnabled);
                }
            }
            catch (ValidationException vex)
            {
                logger.LogWarning(EventIds.ValidationFailed, vex, "A validation failed while completing a signature");
                // This may throw a PKI-specific key-usage error. Otherwise the warning is followed
                // by an unsuccessful response whose content item is still null, because the
                // exception came before the assignment.
                tryThrowCustomValidationException(vex, data.Pki);
                return (new CompleteSignatureResponse
                {
                    Success = false,
                    ValidationResults = mc.ToModel(vex.ValidationResults)
                }, completeSignatureDto);
            }
            catch (TimestampException)
            {
                // Any timestamp failure during completion is reported with this single error code.
                throw exception.Api(ErrorCodes.TimestampCannotBeCreated);
            }
            catch (Exception ex) when (ex is Melsano.Pki.InvalidPdfException || 
                                      ex is iTextSharp.text.exceptions.InvalidPdfException || 
                                      ex.IsAppendModeRequiresRecoveredPdfException())
            {
                // Both libraries' invalid-PDF exceptions, and the
                // append-mode-requires-recovered-PDF case, are reported as one InvalidPdf error.
                logger.LogWarning(ex, "Invalid PDF while completing a signature");
                throw exception.Api(ErrorCodes.InvalidPdf);
            }
            catch (Exception ex) when (ex is PasswordProtectedPdfException || ex is BadPasswordException)
            {
                // Covers both the PKI library's password exception and the iTextSharp one, which
                // is aliased in the usings to avoid ambiguity.
                throw exception.Api(ErrorCodes.PdfIsPasswordProtected);
            }
            catch (Exception ex) when (ex.IsPkiComputeSignatureException())
            {
                // Failures from computing the PKI signature are logged with the flow action id and
                // returned as the EventDataIsNull code.
                logger.LogError(ex, "Error completing signature for flow action: {FlowAction}", data.FlowActionId);
                throw exception.Api(ErrorCodes.EventDataIsNull);
            }
            catch (Exception ex) when (ex.IsWrongLastCertificateException())
            {
                // Raised when the signing certificate differs from the certificate of earlier
                // signatures on the same document.
                logger.LogError(ex, "Wrong last certificate for signature for flow action: {FlowAction}", data.FlowActionId);
                throw exception.Api(ErrorCodes.WrongSigningCertificateDiffersFromPreviousSignaturesCertificate);
            }

            // Exceptions not matched by the filters above propagate unchanged.
            return (new CompleteSignatureResponse { Success = true }, completeSignatureDto);
        }

        /// <summary>
        /// Second step of a PAdES signature: the signer's signature goes into the PDF prepared at
        /// the start (kept in its transfer data).
        /// </summary>
        private async Task<CompleteSignatureResponseDto> completePadesSignatureAsync(byte[] signature, SignatureCallbackArgument data, Subscription subscription, ITrustArbitrator trustArbitrator, bool? timestampEnabled)
        {
            // Unlike CAdES and XAdES, the PAdES transfer data is passed to the signer as raw bytes
            // without decoding.
            var transferData = await blobStorage.GetAsync(BlobStorageFolders.TransferDatas, data.TransferDataStorageId);

            var signer = new PadesSigner();
            signer.SetPolicy(PadesPolicySpec.GetBasic(trustArbitrator));
            // A per-call value overrides the configured default, and null falls back to the
            // configuration. For example, false disables timestamping even when the configuration
            // enables it.
            if (timestampEnabled ?? timestamperConfig.Enabled)
            {
                signer.SetTimestampRequester(timestampRequesterFactory.Create());
            }
            // The policy and timestamp requester must be set before ComputeSignature, which uses
            // the precomputed signature together with the stored transfer data.
            signer.SetPreComputedSignature(signature, transferData);
            signer.ComputeSignature();

            return new CompleteSignatureResponseDto { CallbackArgument = data, Content = new MemoryStream(signer.GetPadesSignature()) };
        }

        /// <summary>
        /// Second step of a CAdES signature, on the file kept at the start.
        /// </summary>
        private async Task<CompleteSignatureResponseDto> completeCadesSignatureAsync(byte[] signature, SignatureCallbackArgument data, Subscription subscription, ITrustArbitrator trustArbitrator, bool? timestampEnabled)
        {
            // The decoded transfer data supplies the original content, the signer certificate and
            // the bytes that were signed, all kept from the start step.
            var transferData = ContentTransferData.Decode(await blobStorage.GetAsync(BlobStorageFolders.TransferDatas, data.TransferDataStorageId));

            // IsFirstSignature is passed through to createCadesSigner along with the original
            // content and certificate.
            var signer = createCadesSigner(transferData.Content, data.IsFirstSignature, PKCertificate.Decode(transferData.Certificate), trustArbitrator, timestampEnabled);
            signer.SetPrecomputedSignature(signature, transferData.ToSignBytes);
            signer.ComputeSignature();

            return new CompleteSignatureResponseDto { CallbackArgument = data, Content = new MemoryStream(signer.GetSignature()) };
        }

        /// <summary>
        /// Second step of a XAdES signature, on the XML kept at the start.
        /// </summary>
        private async Task<CompleteSignatureResponseDto> completeXadesSignatureAsync(byte[] signature, SignatureCallbackArgument data, Subscription subscription, ITrustArbitrator trustArbitrator, bool? timestampEnabled)
        {
            var transferData = ContentTransferData.Decode(await blobStorage.GetAsync(BlobStorageFolders.TransferDatas, data.TransferDataStorageId));

            // The element identifier type and value from the start step tell the signer which XML
            // element to sign.
            var signer = createXmlSigner(transferData.Content, transferData.ElementIdentifierType, transferData.ElementIdentifier, trustArbitrator, timestampEnabled);
            signer.SetPrecomputedSignature(signature, transferData.SignerTransferData);
            signer.ComputeSignature();

            return new CompleteSignatureResponseDto { CallbackArgument = data, Content = new MemoryStream(signer.GetSignedXml()) };
        }

        /// <summary>
        /// A PDF signed elsewhere (e.g. by a remote signer) is taken as it is.
        /// </summary>
        private static Task<CompleteSignatureResponseDto> completePadesSignatureFromFileAsync(MemoryStream signedFile, SignatureCallbackArgument data)
            => Task.FromResult(new CompleteSignatureResponseDto { CallbackArgument = data, Content = signedFile });

        /// <summary>
        /// The health note is added before the marks are stamped. Each step may replace the stream,
        /// so callers must use the returned stream. With no marks and no note, the input stream
        /// comes back unchanged.
        /// </summary>
        public async Task<MemoryStream> EditFileBeforeFirstSignatureAsync(Document doc, MemoryStream file, List<DocumentMarkDto> marksToBeStamped, Melsano.Pki.PKCertificate certificate)
        {
            if (doc.Type.IsHealthType() && !healthDocumentConfig.Value.DisableNote)
                file = documentMarkService.AddHealthDocumentNote(file, doc.Key, certificate, marksToBeStamped);

            if (marksToBeStamped.Any())
                file = await documentMarkService.StampMarksAsync(file, marksToBeStamped, doc.Id);

            return file;
        }
        /// <summary>
        /// Throws only when an error has the InvalidKeyUsage type and the PKI is Brazil or Ccee. In
        /// every other case it returns silently, and the caller builds an unsuccessful response.
        /// </summary>
        private void tryThrowCustomValidationException(ValidationException ex, JsonStandardPkis? pki = null)
        {
            if (ex.ValidationResults.Errors.Any(e => e.Type == ValidationItemTypes.InvalidKeyUsage))
            {
                if (pki == JsonStandardPkis.Brazil)
                    throw exception.Api(ErrorCodes.CertificateWithoutApproriateUsageICPBrasil);
                else if (pki == JsonStandardPkis.Ccee)
                    throw exception.Api(ErrorCodes.CertificateWithoutApproriateUsageCCEE);
            }
        }
        /// <summary>
        /// Reads the stored file, validates its signers from the given start offset without pending
        /// signatures, then attaches evidences. A null signatureType becomes the enum's default
        /// value.
        /// </summary>
        public async Task<List<SignerDto>> GetSignersAsync(
            BlobStorageFolders folder,
            String storageId,
            String mimeType,
            Boolean validateSignatures,
            List<FlowAction> docFlowActions = null,
            Boolean forceCadesSignature = false,
            Int32? start = null,
            SignatureTypes? signatureType = null,
            Guid? securityContextId = null)
        {
            // The blob is copied into a pooled in-memory stream, because parsing needs a
            // MemoryStream. Both streams are disposed when the method returns.
            using (var signedFile = await blobStorage.OpenReadAsync(folder, storageId))
            using (var fileStream = PooledStreamManager.GetStream())
            {
                await signedFile.CopyToAsync(fileStream);
                // CopyToAsync leaves the position at the end, so the stream must be rewound or
                // parsing would read nothing.
                fileStream.Position = 0;

                var signers = await getSignersAsync(fileStream, mimeType, validateSignatures, docFlowActions, forceCadesSignature, false, start, signatureType.GetValueOrDefault(), securityContextId);

                attachDigitalSignerEvidences(signers, docFlowActions);

                return signers;
            }
        }
        /// <summary>
        /// In-memory overload: it has no start offset, and unlike the blob overload it lets the
        /// caller include pending signatures.
        /// </summary>
        public async Task<List<SignerDto>> GetSignersAsync(
            MemoryStream signedFile,
            String mimeType,
            Boolean validateSignatures,
            List<FlowAction> docFlowActions = null,
            Boolean forceCadesSignature = false,
            Boolean includePending = false,
            SignatureTypes? signatureType = null,
            Guid? securityContextId = null)
        {
            var signers = await getSignersAsync(signedFile, mimeType, validateSignatures, docFlowActions, forceCadesSignature, includePending, null, signatureType.GetValueOrDefault(), securityContextId);

            attachDigitalSignerEvidences(signers, docFlowActions);

            return signers;
        }
        /// <summary>
        /// Collects field name, thumbprint, evidences id and hash from completed non-electronic
        /// Signers and from non-electronic rule users with a signature date, keeping only entries
        /// that have an evidences id. These are then copied onto non-electronic signers that still
        /// lack evidences.
        /// </summary>
        private static void attachDigitalSignerEvidences(List<SignerDto> signers, List<FlowAction> docFlowActions)
        {
            // Without flow actions there is nothing to match, so the signers are left untouched.
            if (docFlowActions == null)
                return;

            var digitalSignatures = docFlowActions
                .SelectMany(fa =>
                    fa switch
                    {
                        Entities.Signer s when !s.IsElectronic && s.Status == Api.ActionStatus.Done =>
                            new[] { (s.SignatureFieldName, s.SigningCertificateThumbprint, s.EvidencesStorageId, s.EvidencesSha256) },
                        SignRule sr =>
                            (sr.SignRuleUsers ?? new List<SignRuleUser>())
                                .Where(sru => !sru.IsElectronic && sru.SignatureDate.HasValue)
                                .Select(sru => (sru.SignatureFieldName, sru.SigningCertificateThumbprint, sru.EvidencesStorageId, sru.EvidencesSha256)),
                        _ => Array.Empty<(String, String, String, String)>(),
                    })
                .Where(e => e.Item3 != null)
                .ToList();

            // Signers that already have an evidences id keep it.
            foreach (var signer in signers.Where(s => !s.IsElectronic && s.EvidencesStorageId == null))
            {
                // Matching uses the field name when the signer has one, and otherwise the
                // certificate thumbprint. Null thumbprints in the flow actions never match.
                var match = !String.IsNullOrEmpty(signer.SignatureFieldName)
                    ? digitalSignatures.FirstOrDefault(e => e.Item1 == signer.SignatureFieldName)
                    : digitalSignatures.FirstOrDefault(e => e.Item2 != null && e.Item2 == signer.CertificateThumbprint);

                // FirstOrDefault on a tuple list yields a tuple with all items null, so a null
                // Item3 means no match.
                if (match.Item3 != null)
                {
                    signer.EvidencesStorageId = match.Item3;
                    signer.EvidencesSha256 = match.Item4;
                    // Removing the used entry stops two signers with the same thumbprint from
                    // sharing one evidence. The first such signer takes the first entry and the
                    // second takes the next.
                    digitalSignatures.Remove(match);
                }
            }
        }
        /// <summary>
        /// Links each parsed signer to a flow action by closest time. Completed Signers use
        /// UpdateDate as their time, and rule users use SignatureDate. Walking from the newest
        /// signing time, each signer takes the candidate with the smallest absolute difference. For
        /// example, a signature at 10:05 with candidates at 10:00 and 10:30 picks 10:00. That
        /// candidate's title (only when the signer has none), ids and flag are copied, and the
        /// candidate is removed.
        /// </summary>
        private void associateSignerToFlowAction(List<FlowAction> docFlowActions, List<SignerDto> signers)
        {
            if (docFlowActions != null)
            {
                var definedSignatureDates = docFlowActions
                    .OfType<Entities.Signer>().Where(fa => fa.Status == Api.ActionStatus.Done).Select(s => (s.Id, (Guid?)null, s.UpdateDate, s.Title, s.SignedViaTelrivik)).ToList();
                definedSignatureDates.AddRange(
                    docFlowActions
                        .OfType<SignRule>().SelectMany(sr => sr.SignRuleUsers).Where(sru => sru.SignatureDate.HasValue)
                        .Select(sru => (sru.SignRuleId, (Guid?)sru.Id, sru.SignatureDate.Value, sru.SignRule.Title, sru.SignedViaTelrivik)));

                foreach (var signer in signers.OrderByDescending(s => s.SigningTime))
                {
                    if (definedSignatureDates == null)
                        break;

                    // Once every candidate has been used, the remaining signers stay unlinked.
                    if (definedSignatureDates.Count == 0)
                        return;

                    // Signers with no signing time are skipped and not linked.
                    if (signer.SigningTime.HasValue)
                    {
                        var closestSignatureDate = definedSignatureDates.OrderBy(ca => Math.Abs((ca.UpdateDate - signer.SigningTime.Value).Ticks)).FirstOrDefault();

                        if (closestSignatureDate.Id == default && closestSignatureDate.Item2 == null
                            && closestSignatureDate.UpdateDate == default && closestSignatureDate.Title == null && closestSignatureDate.SignedViaTelrivik == false)
                            continue;

                        if (String.IsNullOrEmpty(signer.Title))
                            signer.Title = closestSignatureDate.Title;

                        signer.FlowActionId = closestSignatureDate.Id;
                        signer.SignRuleUserId = closestSignatureDate.Item2;
                        signer.SignedViaTelrivik = closestSignatureDate.SignedViaTelrivik;

                        //Not calling remove could cause duplicated signers if validating xml file multiple times
                        definedSignatureDates.Remove(closestSignatureDate);
                    }
                }
            }
        }
        /// <summary>
        /// Finds the flow action named in the field name data and compares the base64 SHA-256 of
        /// the signature bytes with the stored hash. Returns null when there is no data, no such
        /// flow action, no match, or a flow action of another type.
        /// </summary>
        private async Task<SignerDto?> getSignerFromFieldNameDataAsync(
            CustomSignatureFieldNameDto fieldNameData,
            byte[] signature,
            List<FlowAction> flowActions,
            ValidationResults vr)
        {
            if (fieldNameData != null)
            {
                var flowAction = flowActions
                    .FirstOrDefault(fa => fa.Id == fieldNameData.FlowActionId);

                if (flowAction != null)
                {
                    String signatureHash;
                    using (var sha256 = SHA256.Create())
                    {
                        //Calculate the signature hash to compare with the Signer.SignatureHash property
                        var hash = sha256.ComputeHash(signature);
                        signatureHash = Convert.ToBase64String(hash);

                        // The validation results are converted once and attached to whichever
                        // signer is returned.
                        var vrModel = mc.ToModel(vr);

                        switch (flowAction)
                        {
                            // A plain Signer is accepted only when its stored signature hash
                            // equals the computed one.
                            case Entities.Signer signer when signer.SignatureHash == signatureHash:
                                var evidenceUserDataDto = await flowActionService.GetEvidenceUserDataAsync(signer.EvidencesStorageId);

                                return new SignerDto(
                                    signer,
                                    timeService.GetDate(signer.UpdateDate),
                                    true,
                                    signer.SigningCertificateThumbprint,
                                    signer.EvidencesStorageId,
                                    signer.EvidencesSha256,
                                    evidenceUserDataDto,
                                    vrModel);
                            case SignRule signRule:
                                // A rule user is accepted when either its user id matches the
                                // field name data or its stored hash matches. The first such user
                                // wins.
                                var sru = signRule.SignRuleUsers.FirstOrDefault(a =>
                                    a.UserId == fieldNameData.UserId || a.SignatureHash == signatureHash);

                                if (sru != null)
                                {
                                    var evidenceUserRuleDataDto = await flowActionService.GetEvidenceUserDataAsync(sru.EvidencesStorageId);

                                    return new SignerDto(
                                        sru,
                                        timeService.GetDate(sru.SignatureDate),
                                        true,
                                        sru.SigningCertificateThumbprint,
                                        sru.EvidencesStorageId,
                                        sru.EvidencesSha256,
                                        evidenceUserRuleDataDto,
                                        vrModel);
                                }
                                // No rule user matched, so the code falls out of the switch and
                                // returns null.
                                break;
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Reads the 1-based position of a flow action from a field name made of three non-digits,
        /// optional whitespace and digits. For example, "Abc 3" yields index 2, the third flow
        /// action, which is returned only if it is a Signer.
        /// </summary>
        private Entities.Signer? getSignerFromImportedDocument(String signatureFieldName, List<FlowAction> orderedFlowActions)
        {
            var pattern = @"^\D{3}\s*(\d+)";
            var match = Regex.Match(signatureFieldName, pattern);
            if (match.Success && orderedFlowActions != null)
            {
                try
                {
                    // A zero or out-of-range number throws here and is logged below. A number too
                    // large for Int32 overflows in Convert.ToInt32 and is handled the same way.
                    // Both return null.
                    return orderedFlowActions[Convert.ToInt32(match.Groups[1].Value) - 1] as Entities.Signer;
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Error retrieving imported document signer from fieldname: " + signatureFieldName);
                }
            }

            return null;
        }
        /// <summary>
        /// Validates signatures in batches of the configured size, starting at start or zero. When
        /// start is given, exactly one batch runs.
        /// </summary>
        private async Task<List<SignerDto>> parseSignersFromFieldNameInRoundsAsync(
            MemoryStream signedFile,
            List<FlowAction> parsedFlowActions,
            List<FlowAction> docFlowActions,
            IPadesPolicyMapperBySignerInfo policy,
            SignatureTypeValidationContext validationContext,
            Int32? start = null)
        {
            // Batch size per round. Each round asks parseAndValidateSignersAsync for this many
            // signatures from the current offset.
            var signaturesPerRound = generalConfig.Value.NumberSignaturesPerValidationRound;
            var signers = new List<SignerDto>();
            var offset = start ?? 0;
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            int countN;

            // Ignore the maximum seconds param when querying for specific start.
            do
            {
                var sublist = await parseAndValidateSignersAsync(signedFile, policy, parsedFlowActions, docFlowActions, validationContext, offset, signaturesPerRound);
                signers.AddRange(sublist);
                countN = sublist.Count;
                // The offset moves by the count actually returned, so a short batch still advances
                // correctly.
                offset += countN;

                if (start.HasValue)
                    break;

                // Limits are checked only after a full round, so the totals can overshoot. For
                // example, with 10 per round and a cap of 25, three rounds return 30 signers. A
                // cap of zero or less disables the count limit. The loop also ends on an empty
                // batch or when the offset reaches 1000.
                if (stopWatch.Elapsed.TotalSeconds > generalConfig.Value.MaxEllapsedSecondsForRoundsValidation ||
                    (generalConfig.Value.MaxTotalOfSignaturesForRoundsValidation > 0 && signers.Count >= generalConfig.Value.MaxTotalOfSignaturesForRoundsValidation))
                    break;
            }
            while (countN > 0 && offset < 1000);

            return signers;
        }
    }
}
