/*
 * Starts scanning sessions on an external scanner service and turns a finished session into upload
 * files and signers for the site. CreateScanSessionAsync builds the return URL and access link
 * from the site URL, localized text and scanner config, then hands back the scanner's redirect
 * URL. LoadScanSessionAsync later reads the session by id, stores each document's content in blob
 * storage under a fresh id and builds one signer per document from its scanning-person metadata.
 * Signers are then reduced to one per normalized identifier.
 */
using System.Net;
using Microsoft.Extensions.Options;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Scan;
using Microsoft.Extensions.Localization;
using Melsano.Scanner.Client;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Error;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Melsano.Scanner.Api;
using Melsano.Scanner.Api.ScanSession;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;

namespace Melsano.Signer.Site.Services;

public class ScanService
{
    private readonly IScannerService scannerService;
    private readonly IAccessTicketProvider accessTicketProvider;
    private readonly BlobStorage blobStorage;
    private readonly IOptions<GeneralConfig> generalconfig;
    private readonly Grant.Id.Client.IGrantIdUserService grantIdUserService;
    private readonly ExceptionBuilder exception;
    private readonly OidcConfig oidcConfig;
    private readonly IStringLocalizer<SignatureService> signatureServiceLocalizer;
    private readonly UserService userService;
    private readonly IStringLocalizer<ErrorModelResource> errorLocalizer;
    private readonly IOptions<AppScannerConfig> appScannerConfig;
    private readonly IdentifierHandlerProvider identifierHandlerProvider;
    public ScanService(
        IScannerService scannerService,
        IAccessTicketProvider accessTicketProvider,
        BlobStorage blobStorage,
        IOptions<GeneralConfig> generalconfig,
        Grant.Id.Client.IGrantIdUserService grantIdUserService,
        IOptions<OidcConfig> oidcConfig,
        ExceptionBuilder exception,
        IStringLocalizer<SignatureService> signatureServiceLocalizer,
        UserService userService,
        IStringLocalizer<ErrorModelResource> errorLocalizer,
        IOptions<AppScannerConfig> appScannerConfig,
        IdentifierHandlerProvider identifierHandlerProvider)
    {
        this.scannerService = scannerService;
        this.accessTicketProvider = accessTicketProvider;
        this.blobStorage = blobStorage;
        this.generalconfig = generalconfig;
        this.grantIdUserService = grantIdUserService;
        this.exception = exception;
        this.oidcConfig = oidcConfig.Value;
        this.signatureServiceLocalizer = signatureServiceLocalizer;
        this.userService = userService;
        this.errorLocalizer = errorLocalizer;
        this.appScannerConfig = appScannerConfig;
        this.identifierHandlerProvider = identifierHandlerProvider;
    }

    public async Task<string> CreateScanSessionAsync(string relativeUrl, bool multifile)
    {
        var siteUri = new Uri(generalconfig.Value.SiteUrl);
        // Uri resolution follows relative-reference rules: if SiteUrl's path lacks a trailing
        // slash, its last segment is replaced by "validate" rather than extended.
        var accessLinkRelativeUri = new Uri(siteUri, "validate");
        var accessLinkFormat = signatureServiceLocalizer["accessLinkFormat"].ToString()!;
        // Only the literal "{uri}" token is substituted; any other text in the localized format
        // passes through unchanged.
        accessLinkFormat = accessLinkFormat.Replace("{uri}", accessLinkRelativeUri.AbsoluteUri)!;
        var response = await scannerService.CreateScanSessionAsync(new CreateScanSessionRequest2()
        {
            InputType = appScannerConfig.Value.InputType,
            MetadataInputEnabled = appScannerConfig.Value.MetadataInputEnabled,
            SignatureEnabled = true,
            MetadataPresets = appScannerConfig.Value.MetadataPresets,
            ReturnUrl = new Uri(siteUri, relativeUrl).AbsoluteUri,
            Multifile = multifile,
            AccessLinkFormat = accessLinkFormat
        }, appScannerConfig.Value.SubscriptionId)!;

        return response.RedirectUrl;
    }

    public async Task<Melsano.Scanner.Api.Documents.DocumentLookupResponse> GetScannedDocumentInfoAsync(string key)
    {
        return await scannerService.GetDocumentByUidAsync(key);
    }

    public async Task<LoadScanSessionResponse> LoadScanSessionAsync(Guid scanSessionId)
    {
        var scanSession = await scannerService.GetScanSessionAsync(scanSessionId);

        // The response starts out unsuccessful with empty lists, which is exactly what a
        // non-successful session returns.
        var response = new LoadScanSessionResponse
        {
            Files = [],
            Signers = [],
            Success = false
        };

        // Any result other than Success returns an unsuccessful response with empty file and signer
        // lists.
        if (scanSession.Result is ScanSessionResults.Success)
        {
            response.Success = true;
            foreach (var doc in scanSession.Documents)
            {
                // The id is new per document and unrelated to doc.Uid; the same value names the
                // blob and forms the download link, so the two match.
                Guid fileId = Guid.NewGuid();
                var scanFile = new ScannedFileModel
                {
                    Id = fileId,
                    Name = doc.FileName,
                    DisplayName = Path.GetFileNameWithoutExtension(doc.FileName),
                    ContentType = doc.ContentType,
                    Size = doc.ContentLength,
                    Location = accessTicketProvider.GetDownloadLink("/api/uploads/" + fileId) + "&contentType=" + WebUtility.UrlEncode(doc.ContentType),
                    Uid = doc.Uid
                };
                var signer = new ParticipantUserModel()
                {
                    Name = doc.AdministrativeMetadata.ScanningPersonName,
                    Identifier = doc.AdministrativeMetadata.ScanningPersonCpf,
                    IdentifierType = IdentifierTypes.Cpf,
                    Email = await userService.TryGetGrantUserEmailByIdentifierAsync(IdentifierTypes.Cpf, doc.AdministrativeMetadata.ScanningPersonCpf)
                        ?? doc.AdministrativeMetadata.ScanningPersonEmail
                };
                // Throwing aborts the whole load, but blobs already stored for earlier documents
                // in this loop stay in storage.
                if (string.IsNullOrEmpty(signer.Email))
                    throw exception.Api(ErrorCodes.NoEmailFromSignerWithCpf, new { doc.FileName });

                // The document stream is disposed right after the upload finishes, so each
                // document holds at most one open stream.
                using (var docStream = await doc.OpenReadAsync())
                    await blobStorage.PutAsync(BlobStorageFolders.Uploads, scanFile.Id.ToString(), docStream);

                response.Signers.Add(signer);
                response.Files.Add(scanFile);
            }
        }

        // Grouping by normalized identifier keeps the first signer in document order. Two
        // documents whose CPFs normalize to the same value yield one signer, while both files stay
        // in Files. On an unsuccessful session this runs on an empty list and changes nothing.
        response.Signers = response.Signers
            .GroupBy(signer =>
            {
                var handler = identifierHandlerProvider.GetHandlerOfType(signer.IdentifierType);
                return handler.NormalizeIdentifier(signer.Identifier);
            })
            .Select(group => group.First())
            .ToList();

        return response;
    }
}
