/*
 * Connects the site to an external scanner service: it opens scan sessions that send the user back
 * to a page of this site and reads back the scanned files once a session ends.
 * CreateScanSessionAsync returns the scanner's redirect URL for the user. LoadScanSessionAsync
 * copies every scanned document into the Uploads blob folder under a fresh id and links to the
 * site's own upload route. LoadScanSessionFileAsync takes only the first document and links
 * straight to the scanner's download.
 */
using Melsano.Scanner.Api;
using Melsano.Scanner.Api.ScanSession;
using Melsano.Scanner.Client;

using Melsano.Signer.Api.Scan;

using Melsano.Spa.Api;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;

using Microsoft.Extensions.Options;

using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services {
    public class ScanService {
        private readonly IScannerService scannerService;
        private readonly IAccessTicketProvider accessTicketProvider;
        private readonly BlobStorage blobStorage;
        private readonly IOptions<GeneralConfig> generalconfig;
        public ScanService(IScannerService scannerService, IAccessTicketProvider accessTicketProvider, BlobStorage blobStorage, IOptions<GeneralConfig> generalconfig) {
            this.scannerService = scannerService;
            this.accessTicketProvider = accessTicketProvider;
            this.blobStorage = blobStorage;
            this.generalconfig = generalconfig;
        }

        public async Task<string> CreateScanSessionAsync(string relativeUrl,bool multifile) {
            // The return address is resolved against SiteUrl by standard Uri rules. A relativeUrl
            // starting with a slash replaces the site's path, and if SiteUrl lacks a trailing
            // slash its last path segment is dropped.
            var scanSession = await scannerService.CreateScanSessionAsync(new Uri(new Uri(generalconfig.Value.SiteUrl), relativeUrl).AbsoluteUri, multifile);
            return scanSession.RedirectUrl;
        }
        
        public async Task<LoadScanSessionResponse> LoadScanSessionAsync(Guid scanSessionId) {

            var scanSession = await scannerService.GetScanSessionAsync(scanSessionId);

            // Defaults to Success false with an empty file list, which is what callers get while
            // the session has no result yet or ended with any other result.
            var response = new LoadScanSessionResponse() {
                Files = new System.Collections.Generic.List<ScanFileModel>(),
                Success = false
            };

            if (scanSession.Result.HasValue) {
                if (scanSession.Result.Value == ScanSessionResults.Success) {
                    response.Success = true;
                    foreach (var item in scanSession.Documents) {
                        // A new id per file, independent of the scanner's document id. It serves
                        // both as the blob name and in the download link, so the two must match.
                        var id = Guid.NewGuid();
                        var scanFile = new ScanFileModel() {
                            Id = id,
                            Name = item.FileName,
                            ContentType = item.ContentType,
                            DisplayName = item.FileName,
                            Size = item.ContentLength,
                            Location = accessTicketProvider.GetDownloadLink("/api/uploads/" + id.ToString())
                                + "&contentType=" + WebUtility.UrlEncode(item.ContentType)
                        };

                        // The scanned content is copied into this site's storage before the entry
                        // is listed. A failing read or upload throws, so no response is returned.
                        using (var docStream = await item.OpenReadAsync()) {
                            await blobStorage.PutAsync(Classes.BlobStorageFolders.Uploads, scanFile.Id.ToString(), docStream);
                        }

                        response.Files.Add(scanFile);
                    }
                }
            }

            return response;
        }

        public async Task<ScanSessionFileResponse> LoadScanSessionFileAsync(Guid scanSessionId) {

            var scanSession = await scannerService.GetScanSessionAsync(scanSessionId);

            var response = new ScanSessionFileResponse() {
                File = null,
                Success = false
            };

            if (scanSession.Result.HasValue) {
                if (scanSession.Result.Value == ScanSessionResults.Success && scanSession.Documents != null && scanSession.Documents.Count > 0) {
                    response.Success = true;
                    // Pega o primeiro arquivo da sessão, pois a rota /document não retorna mais que um anexo.
                    var doc = scanSession.Documents.First();
                    // Unlike LoadScanSessionAsync, this keeps the scanner's own document id,
                    // copies nothing to blob storage and takes the link from the scanner service.
                    var scanFile = new ScanFileModel() {
                        Id = doc.Id,
                        Name = doc.FileName,
                        ContentType = doc.ContentType,
                        DisplayName = doc.FileName,
                        Size = doc.ContentLength,
                        Location = await scannerService.GetDocumentDownloadLinkAsync(doc.Id)
                    };

                    response.File = scanFile;
                }
            }

            return response;
        }
    }
}
