/*
 * Inspects a signed file and, when the request asks to validate, also validates its signatures. It
 * returns the signers and, where possible, the encapsulated content. The file is normalized and
 * digested first. If a stored document has that digest, the answer comes from the stored signers
 * and summary without parsing the file. Otherwise a signature service chosen from the file's MIME
 * type opens it with a detached data file, with data hashes, or alone. The transaction limit is
 * checked before any parsing, and the transaction is registered and saved only after a response is
 * built, so the early return for a missing data digest records nothing.
 */
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Documents;
using Melsano.TelreTo.Api.SignatureInspection;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.RemoteSignature;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.IO;

namespace Melsano.TelreTo.Site.Services;

public class SignatureInspectionService
{
    private readonly IOptions<AppGeneralConfig> appConfig;
    private readonly FileResolver fileResolver;
    private readonly SignaturePolicyService signaturePolicyService;
    private readonly SignatureServiceProvider signatureServiceProvider;
    private readonly EntitiesRepository entitiesRepository;
    private readonly ModelRepository modelRepository;
    private readonly ModelConverter modelConverter;
    private readonly ILogger<SignatureInspectionService> logger;
    private readonly FileReturner fileReturner;
    private readonly TempFileProvider tempFileProvider;
    private readonly TransactionService transactionService;
    private readonly TransactionLimitingService transactionLimitingService;

    public SignatureInspectionService(
        IOptions<AppGeneralConfig> appConfig,
        FileResolver fileResolver,
        SignaturePolicyService signaturePolicyService,
        SignatureServiceProvider signatureServiceProvider,
        EntitiesRepository entitiesRepository,
        ModelRepository modelRepository,
        ModelConverter modelConverter,
        ILogger<SignatureInspectionService> logger,
        FileReturner fileReturner,
        TempFileProvider tempFileProvider,
        TransactionService transactionService,
        TransactionLimitingService transactionLimitingService)
    {
        this.appConfig = appConfig;
        this.fileResolver = fileResolver;
        this.signaturePolicyService = signaturePolicyService;
        this.signatureServiceProvider = signatureServiceProvider;
        this.entitiesRepository = entitiesRepository;
        this.modelRepository = modelRepository;
        this.modelConverter = modelConverter;
        this.logger = logger;
        this.fileReturner = fileReturner;
        this.tempFileProvider = tempFileProvider;
        this.transactionService = transactionService;
        this.transactionLimitingService = transactionLimitingService;
    }

    /// <summary>
    /// trustArbitrator and both policy arguments only matter when request.Validate is set;
    /// forceBlobResultOnEncapsulatedContent is only passed through to the file returner.
    /// </summary>
    public async Task<InspectSignatureResponse> InspectSignatureAsync(
        InspectSignatureRequest request,
        SubscriptionTrustArbitrator trustArbitrator,
        Guid? defaultSignaturePolicyId = null,
        IEnumerable<Guid>? acceptableExplicitPolicies = null,
        bool forceBlobResultOnEncapsulatedContent = false)
    {
        // A data file counts when present, but data hashes count only when the list has at least
        // one item, so an empty list behaves like no hashes.
        var hasDataFile = request.DataFile != null;
        var hasDataHashes = request.DataHashes?.Any() == true;
        var normalizedFile = await fileResolver.NormalizeAsync(request.File);
        var normalizedDataFile = hasDataFile ? await fileResolver.NormalizeAsync(request.DataFile) : null;

        // The digest of the normalized signature file is both the lookup key for stored documents
        // and the value recorded in the transaction at the end.
        var fileDigest = await fileResolver.GetDigestAsync(normalizedFile);

        var document = await entitiesRepository.FindDocumentByDigestAsync(fileDigest);

        // Validation and plain inspection are metered as different transaction types. The limit is
        // checked before either branch does any work, so a request over the limit fails before the
        // file is opened.
        var transactionType = request.Validate ? TransactionTypesV2.SignatureValidation : TransactionTypesV2.SignatureInspection;
        await transactionLimitingService.EnsureTransactionLimitNotReachedAsync(transactionType);

        InspectSignatureResponse response;

        // Is this a document created by this TELRETO product?
        if (document != null)
        {
            var signers = await modelRepository.GetDocumentSignersAsync(document);

            DocumentSummary docSummary = await modelConverter.ToSummaryAsync(document);

            response = new InspectSignatureResponse
            {
                Success = true,
                Signers = signers,
                Document = docSummary,
            };
        }
        else
        {
            // When validation is not requested these options stay null and are handed to OpenAsync
            // as null.
            SignatureValidationOptions? validationOptions = null;

            if (request.Validate)
            {
                // The default policy is resolved here, so an unknown id throws at once. The
                // explicit list is a lazy Select, so an unknown id in it throws only when the list
                // is enumerated. A null explicit list becomes an empty collection.
                validationOptions = new SignatureValidationOptions(trustArbitrator)
                {
                    MaxSignaturesToValidate = appConfig.Value.SignatureInspectionMaxValidations,
                    DefaultSignaturePolicy = defaultSignaturePolicyId is not null ? signaturePolicyService.Get(defaultSignaturePolicyId.Value) : null,
                    AcceptableExplicitPolicies = acceptableExplicitPolicies?.Select(signaturePolicyService.Get) ?? [],
                    IgnoreRevocationStatusUnknown = request.IgnoreRevocationStatusUnknown,
                    TrustUncertifiedSigningTime = request.TrustUncertifiedSigningTime
                };
            }

            var type = signatureServiceProvider.GetSignatureTypeFromSignedFile(normalizedFile.MimeType);
            var signatureService = signatureServiceProvider.GetService(type);

            // Rejects a data file or hashes before any stream is opened when the chosen signature
            // service cannot take them.
            if ((hasDataFile || hasDataHashes) && !signatureService.CanOpenDataFile)
                throw new ApiException(ErrorCodesV2.CannotProcessDataFile, $"Specifying a {nameof(InspectSignatureRequest.DataFile)} or {nameof(InspectSignatureRequest.DataHashes)} is not supported for {type} signatures");

            OpenSignatureResult openSignatureResult;

            using (var fileStream = await fileResolver.OpenReadAsync(normalizedFile))
            {
                if (hasDataFile)
                {
                    using var dataFileStream = await fileResolver.OpenReadAsync(normalizedDataFile!);
                    openSignatureResult = await signatureService.OpenAsync(fileStream, dataFileStream, validationOptions);
                }
                else if (hasDataHashes)
                {
                    // Each hash string is parsed by Util.Parse only as OpenAsync consumes the
                    // sequence.
                    openSignatureResult = await signatureService.OpenAsync(fileStream, request.DataHashes!.Select(item => Util.Parse(item)), validationOptions);
                }
                else
                {
                    // Without a data file or hashes, a signature that needs the signed data's
                    // digest raises MissingDataDigestException. It becomes a
                    // RequiresDataFileOrHashes response naming the digest algorithm, and this
                    // return skips registration and saving.
                    try
                    {
                        openSignatureResult = await signatureService.OpenAsync(fileStream, validationOptions);
                    }
                    catch (Pki.MissingDataDigestException e)
                    {
                        return new InspectSignatureResponse
                        {
                            Failure = InspectSignatureFailures.RequiresDataFileOrHashes,
                            MissingDataHash = modelConverter.ToModel(e.DigestAlgorithm)
                        };
                    }
                }
            }

            FileReferenceModel? encapsulatedContent = null;

            if (signatureService.CanExtractEncapsulatedContent && request.ExtractEncapsulatedContent)
            {
                try
                {
                    // A fresh stream is opened because the first one was read by OpenAsync and
                    // disposed when its using block ended.
                    using var fileStream2 = await fileResolver.OpenReadAsync(normalizedFile);

                    using var tempFile = tempFileProvider.Create();

                    signatureService.ExtractEncapsulatedContent(fileStream2, tempFile.Stream);

                    // Rewinds the temp file after writing so the returner reads the extracted
                    // content from its start.
                    tempFile.Rewind();

                    string? id;

                    // Strips only the last extension of the signature file name and looks up a
                    // MIME type for what remains. For example, report.pdf.p7s is looked up as
                    // report.pdf. With no name or no match, null is passed on.
                    if (!string.IsNullOrEmpty(normalizedFile.Name) && Util.TryGetMimeMapping(Path.GetFileNameWithoutExtension(normalizedFile.Name), out var mimeType))
                        id = mimeType;
                    else
                        id = null;

                    encapsulatedContent = await fileReturner.GetFileReferenceAsync(tempFile.Stream, id, forceBlobResultOnEncapsulatedContent);
                }
                catch (Exception ex)
                {
                    // Extraction failure is only logged: the response still succeeds, with
                    // EncapsulatedContent null while HasEncapsulatedContent still comes from the
                    // open result.
                    logger.LogWarning(ex, "Failed to extract encapsulated content from signature file {signatureFileBlobToken}", normalizedFile.BlobToken);
                }
            }

            response = new InspectSignatureResponse
            {
                Success = true,
                Signers = openSignatureResult.Signers,
                EncapsulatedContent = encapsulatedContent,
                EncapsulatedContentType = openSignatureResult.CmsContentType,
                HasEncapsulatedContent = openSignatureResult.HasEncapsulatedContent,
            };
        }

        if (request.Validate)
            transactionService.RegisterSignatureValidation(fileDigest);
        else
            transactionService.RegisterSignatureInspection(fileDigest);

        // Runs only after the response is built, so a call that throws earlier saves nothing
        // through this repository.
        await entitiesRepository.SaveChangesAsync();

        return response;
    }
}
