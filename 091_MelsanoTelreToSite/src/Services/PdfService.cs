/*
 * Marks, timestamps and PDF/A-converts PDF files, recording each finished operation as a
 * transaction and persisting it through the entities repository. Marking opens the resolved file,
 * checks mark pages, converts the marks to PKI models and applies them into a temp file. Stamping
 * runs through AddStampAsync, which checks the stamp limit, configures a PAdES timestamper and
 * returns the stamped bytes; ProcessStampPdfRequestAsync writes those bytes out and saves. PDF/A
 * conversion passes blob references to the external PDF service client, checks the returned
 * validation against the configured acceptance policy, and records either a conversion or a
 * validation.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Melsano.PdfService.Api;
using Melsano.PdfService.Api.Conversion;
using Melsano.PdfService.Api.Validation;
using Melsano.PdfService.Client;
using Melsano.Pki;
using Melsano.Pki.BrazilTrustServices;
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.PadesSignature;
using Melsano.TelreTo.Api.Pdf;
using Melsano.TelreTo.Site.ClientAppApi.Documents;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services
{
    /// <summary>
    /// Service that adds marks and timestamp stamps to PDF files and converts them to PDF/A.
    /// </summary>
    public class PdfService
    {
        private readonly PkiModelConverter _pmc;
        private readonly FileResolver _fileResolver;
        private readonly TimestampService _timestampService;
        private readonly TransactionService _transactionService;
        private readonly TransactionLimitingService _transactionLimitingService;
        private readonly IEntitiesRepository _entitiesRepository;
        private readonly SignatureSubjectResolver _signatureSubjectResolver;
        private readonly DateTimeService _dateTimeService;
        private readonly IPdfMarkingService _pdfMarkingService;
        private readonly IOptions<PdfConfig> _pdfConfig;
        private readonly IPdfServiceClient _pdfServiceClient;

        public PdfService(PkiModelConverter pmc, FileResolver fileResolver, TimestampService timestampService, TransactionService transactionService, TransactionLimitingService transactionLimitingService, IEntitiesRepository entitiesRepository, SignatureSubjectResolver signatureSubjectResolver, DateTimeService dateTimeService, IPdfMarkingService pdfMarkingService, IOptions<PdfConfig> pdfConfig, IPdfServiceClient pdfServiceClient)
        {
            _pmc = pmc;
            _fileResolver = fileResolver;
            _timestampService = timestampService;
            _transactionService = transactionService;
            _transactionLimitingService = transactionLimitingService;
            _entitiesRepository = entitiesRepository;
            _signatureSubjectResolver = signatureSubjectResolver;
            _dateTimeService = dateTimeService;
            _pdfMarkingService = pdfMarkingService;
            _pdfConfig = pdfConfig;
            _pdfServiceClient = pdfServiceClient;
        }

        /// <summary>
        /// Writes the marked PDF into tempFile; the marker is set up from the request's signed-PDF
        /// flags before any mark is added.
        /// </summary>
        public async Task AddMarksAsync(PdfAddMarksRequest request, TempFileReference tempFile)
        {
            var marker = new PdfMarker
            {
                ThrowIfSignedPdf = request.AbortIfSigned,
                PreserveSignaturesVisualRepresentation = request.PreserveSignaturesVisualRepresentation,
            };

            var file1 = request.File.ToFileReferenceModel();
            // Info is filled before the file is opened; the same reference's Name is later used to
            // register the marks transaction.
            await _fileResolver.FillInfoAsync(file1);

            using (var fileStream1 = await _fileResolver.OpenReadAsync(file1))
            using (var pdf = PdfContext.Create(fileStream1))
            {
                // Page numbers are checked against the opened document, so a mark on a missing
                // page fails before any conversion or marking work.
                request.Marks.ValidateMarksPages(pdf);

                // Mark coordinates are interpreted through a coordinate system built from the
                // request itself.
                var marks = await _pmc.ToPkiAsync(request.Marks,
                    new PdfCoordinatesSystem(request), null);

                marks.ForEach(marker.AddMark);

                _pdfMarkingService.ApplyMarks(marker, pdf, tempFile, false);
            }

            // The transaction is registered and saved only after the using block has finished
            // without an exception, so a failed marking records nothing.
            _transactionService.RegisterPdfMarks(file1.Name);
            await _entitiesRepository.SaveChangesAsync();
        }

        public async Task ProcessStampPdfRequestAsync(StampPdfRequest request, TempFileReference tempFile)
        {
            var file = request.File;

            await _fileResolver.FillInfoAsync(file);
            // The stream stays open until the method ends, which covers every read AddStampAsync
            // makes of it, including the rewind for the visual representation.
            using var fileStream = await _fileResolver.OpenReadAsync(file);
            var stamp = await AddStampAsync(
                fileStream,
                file.Name,
                request.TimestampTier,
                request.CustomSignatureFieldName,
                request.Reason,
                request.VisualRepresentation);
            // The save persists the stamp transaction that AddStampAsync registered but did not
            // save.
            await tempFile.Stream.WriteAsync(stamp);
            await _entitiesRepository.SaveChangesAsync();
        }

        /// <summary>
        /// Returns the stamped PDF bytes without saving; callers must call SaveChangesAsync
        /// themselves for the registered transaction to persist, as ProcessStampPdfRequestAsync
        /// does.
        /// </summary>
        public async Task<byte[]> AddStampAsync(
            Stream fileStream,
            string fileName,
            string timestampTier,
            string customSignatureFieldName = null,
            string reason = null,
            PadesVisualRepresentationModel visualRepresentation = null)
        {
            // The limit is checked first, so a reached limit throws before a timestamp requester
            // is fetched or the PDF is read.
            await _transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionTypesV2.PdfStamp);

            var stamper = new PadesTimestamper();
            stamper.SetPolicy(getStampPolicy());
            // The tier string is resolved with GetTierByIdentifierOrDefault before a requester is
            // built for that tier.
            stamper.SetTimestampRequester(await _timestampService.GetTimestampRequesterAsync(_timestampService.GetTierByIdentifierOrDefault(timestampTier)));

            if (visualRepresentation != null)
            {
                // The PDF is opened here only to count pages for validating the visual
                // representation's page number.
                using (var pdf = PdfContext.Create(fileStream))
                {
                    visualRepresentation.Position.PageNumber.ValidatePageNumber(pdf.PagesCount, "visual representation");

                    // Rewinds the stream after the page count was read, so SetPdf below receives
                    // the file from its start; this requires a seekable stream.
                    fileStream.Seek(0, SeekOrigin.Begin);
                    stamper.SetVisualRepresentation(await _pmc.ToPkiAsync(
                        visualRepresentation,
                        await _dateTimeService.GetDateTimeFormatOptionsForRequestAsync()));
                }
            }

            // A null or empty field name or reason leaves the stamper's own defaults in place.
            if (!string.IsNullOrEmpty(customSignatureFieldName))
                stamper.SetCustomSignatureFieldName(customSignatureFieldName);

            if (!string.IsNullOrEmpty(reason))
                stamper.SetReason(reason);

            // The PDF is set only after every option is configured; Stamp runs, then
            // GetStampedSignature returns the resulting bytes.
            stamper.SetPdf(fileStream);
            stamper.Stamp();
            var stampResult = stamper.GetStampedSignature();
            // Registered only after a successful stamp, since any exception above skips this line.
            _transactionService.RegisterPdfStamp(fileName);
            return stampResult;
        }

        private static PadesPolicySpec getStampPolicy()
        {
            // Uses the basic PAdES policy with the any-trust arbitrator instance and switches off
            // LTV in the stamper specs.
            var policy = PadesPolicySpec.GetBasic(TrustAnyArbitrator.Instance);
            policy.StamperSpecs.EnableLtv = false;
            // The PKI library raises no delta CRL, OCSP, CA certificate or timestamp items in
            // timestamp validation, so nothing there needs downgrading.
            return policy;
        }

        /// <summary>
        /// Check if the server can be used for PDF/A conversion.
        /// </summary>
        public bool IsPdfAConversionEnabled()
        {
            // Conversion is available exactly when the PDF service client reports itself
            // configured.
            return _pdfServiceClient.IsConfigured();
        }

        /// <summary>
        /// Check if the server can be used for PDF/A conversion and transaction limit has not been reached for all PDF/A transaction types.
        /// Throws an exception if one of the limits has been reached or PDF/A service is not available.
        /// </summary>
        public async Task EnsureCanPerformPdfAOperationsAsync()
        {
            // Availability is checked before the limits, and both the conversion and validation
            // limits must pass, because the outcome of a conversion call is not known until it
            // returns.
            if (!IsPdfAConversionEnabled())
                throw new ApiException(ErrorCodesV2.PdfAGeneralUnavailable, "PDF/A converter is not available for this server.");

            await _transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionTypesV2.PdfAConversion);
            await _transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionTypesV2.PdfAValidation);
        }

        /// <summary>
        /// Prepare blob information and convert given file stored in a blob to PDF/A.
        /// </summary>
        /// <param name="subject">Signature subject information.</param>
        /// <param name="ct">Cancellation token (can be default(<see cref="CancellationToken"/>)).</param>
        /// <param name="pdfALimitsAlreadyVerified">Flag to tell that the caller has already checked the PDF/A conversion limits.</param>
        /// <returns>PDF/A conversion metadata.</returns>
        /// <exception cref="PdfAPolicyException">If the conversion/validation process has failed and configuration does not allow the file to be accepted anyway.</exception>
        public async Task<PdfAConversionMetadata> PrepareBlobsAndConvertToPdfAAsync(SignatureSubject subject, CancellationToken ct, bool pdfALimitsAlreadyVerified = false)
        {
            // Callers that already ran EnsureCanPerformPdfAOperationsAsync pass true to avoid a
            // second round of checks.
            if (!pdfALimitsAlreadyVerified)
                await EnsureCanPerformPdfAOperationsAsync();

            BlobStorageFolders inputBlobFolder;
            string inputBlobName;
            if (subject.PreparedPdfBlobId != null)
            {
                // the PDF to be processed is the one already stored in the prepared PDFs folder
                inputBlobFolder = BlobStorageFolders.PreparedPdfs;
                inputBlobName = subject.PreparedPdfBlobId.Value.ToString();
            }
            else
            {
                // the PDF to be processed is the original file
                (inputBlobFolder, inputBlobName) = _signatureSubjectResolver.GetOriginalBlobReference(subject);
            }

            // An existing prepared blob id is reused, so the output overwrites the input in place;
            // for example, a subject with PreparedPdfBlobId X reads and writes PreparedPdfs/X,
            // while a subject without one gets a fresh Guid in the prepared folder.
            var convertedPdfBlobId = subject.PreparedPdfBlobId ?? Guid.NewGuid();

            // Both the default profile and the acceptance policy come from the PDF/A section of
            // PdfConfig.
            var profile = _pdfConfig.Value.PdfA.DefaultProfile;
            var policy = _pdfConfig.Value.PdfA.ProfileAcceptancePolicy;

            try
            {
                // Input validation is restricted to the default profile unless the policy is Any,
                // in which case a null profile is sent.
                var convertResult = await _pdfServiceClient.ConvertToPdfAAsync(new ConvertToPdfARequest
                {
                    InputBlob = new BlobReference
                    {
                        Folder = inputBlobFolder.ToString(),
                        Name = inputBlobName,
                    },
                    OutputBlob = new BlobReference
                    {
                        Folder = BlobStorageFolders.PreparedPdfs.ToString(),
                        Name = convertedPdfBlobId.ToString(),
                    },
                    InputValidation = new ConvertToPdfAInputValidationOptions
                    {
                        Profile = policy != PdfAProfileAcceptancePolicies.Any ? profile : null
                    },
                    Profile = profile,
                }, ct);

                // When an output was created its validation is used; otherwise the input's
                // validation describes the untouched file.
                var validation = convertResult.OutputCreated ? convertResult.OutputValidation : convertResult.InputValidation;

                // A missing validation result counts as non-compliant, because null is not equal
                // to true.
                if (validation?.IsCompliant != true)
                    throw new PdfAPolicyException(PdfAPolicyFailures.NonCompliantFile, "The PDF file could not be converted to PDF/A. The output file is not compliant with the PDF/A standard.");

                // Under StrictDefault a compliant file still fails if its profile differs from the
                // configured default, for example a file validated as one profile when another is
                // required.
                if (policy == PdfAProfileAcceptancePolicies.StrictDefault && validation.Profile != profile)
                    throw new PdfAPolicyException(PdfAPolicyFailures.NonCompliantFile, "The file is compliant with a different PDF/A profile than the one required by the strict acceptance policy.");

                // PreparedPdfBlobId is set only when an output was created, so a file that was
                // only validated keeps its earlier input reference.
                if (convertResult.OutputCreated)
                {
                    _transactionService.RegisterPdfAConversion();
                    subject.PreparedPdfBlobId = convertedPdfBlobId;
                }
                else
                {
                    _transactionService.RegisterPdfAValidation();
                }

                // A single save persists both the registered transaction and the subject's updated
                // blob id.
                await _entitiesRepository.SaveChangesAsync();

                return new PdfAConversionMetadata
                {
                    ConvertedToPdfA = convertResult.OutputCreated,
                    PdfAProfile = validation.Profile,
                };
            }
            catch (PdfServiceException ex) when (ex.ErrorCode == ErrorCodes.SignedPdfDetected)
            {
                // A signed non-PDF/A file is rejected unless configuration allows it; if allowed,
                // it counts as a validation and the method returns null, which callers must
                // handle.
                if (!_pdfConfig.Value.PdfA.AcceptNonPdfASignedFiles)
                    throw new PdfAPolicyException(PdfAPolicyFailures.NonCompliantFile, "Signed non PDF/A compliant file detected.", ex);

                _transactionService.RegisterPdfAValidation();
                await _entitiesRepository.SaveChangesAsync();

                return null;
            }
            catch (PdfServiceException ex) when (ex.ErrorCode == ErrorCodes.InvalidPdfFile)
            {
                // Invalid PDF input maps to its own policy failure, with the service exception
                // kept as the inner exception.
                throw new PdfAPolicyException(PdfAPolicyFailures.InvalidPdfFile, "Invalid PDF file detected.", ex);
            }
            catch (PdfServiceException ex)
            {
                // Every other service error code maps to ConversionFailed; this general catch
                // comes after the filtered ones so those keep their specific failures.
                throw new PdfAPolicyException(PdfAPolicyFailures.ConversionFailed, "An error occurred while converting file to PDF/A.", ex);
            }
        }
    }
}
