/*
 * Builds one ZIP archive of every stored or generated document of an order and returns a download
 * descriptor for it. The archive is streamed straight into a new blob in the Temp folder. Each
 * source is either copied from blob storage or produced by a report generator, and entries are
 * written one after another. All entry paths have the form "{order number}/{localized
 * folder}/{file name}". The returned FileModel carries the same Guid that named the temp blob, and
 * the download link is built from that Guid.
 */
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Configuration;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Audit.Client;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using System.IO.Compression;

namespace Melsano.AmpliaRegNg.Site.Business;

public partial class OrderService : IOrderService
{
    public async Task<GenerateZipFileResponse> GenerateZipFileAsync(Entities.Order order)
    {
        // This Guid names the temp blob that receives the archive, and it is returned as the file
        // id and inside the download link, so the two always match.
        var fileId = Guid.NewGuid();
        // The archive is nested inside this stream, so the ZipArchive is disposed first and writes
        // its central directory before the blob stream closes. Returning only after both scopes
        // end means the link points to a complete archive.
        using (var tempFile = await blobStorage.OpenWriteAsync(BlobStorageFolders.Temp, fileId))
        {
            // Holder documents are looked up by order number rather than by the entity, and each
            // one becomes one entry.
            var holderFiles = await holderRepository.SelectDocumentsByOrderNumberAsync(order.Number);

            // Create mode writes entries sequentially, and only one entry can be open at a time.
            // For that reason every entry below is opened, filled and closed before the next
            // CreateEntry call.
            using (var zip = new ZipArchive(tempFile, ZipArchiveMode.Create))
            {
                // All localizer lookups for folder names happen inside this scope, which is
                // created from the configured default culture.
                using (generalConfig.Value.GetDefaultCultureInfo().CreateContext())
                {
                    foreach (var file in holderFiles)
                    {
                        using (var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.HolderFiles, file.Id))
                        {
                            // Extra types take their folder name from holderFileTypeService. Every
                            // other type uses the localizer key "HolderFileTypes.{Type}"; for
                            // example, type Passport looks up "HolderFileTypes.Passport".
                            var fileName = holderFileTypeService.IsExtraType(file.Type) ? holderFileTypeService.GetExtraTypeName(file.Type) : localizer[$"HolderFileTypes.{file.Type}"];
                            // The stored FileName is kept as the entry name. CreateEntry does not
                            // reject duplicates, so two holder files of the same type and file
                            // name produce two entries with the same path.
                            var zipFile = zip.CreateEntry($"{order.Number}/{fileName}/{file.FileName}", appConfig.Value.ZipCompressionLevel); ;
                            using (var zipFileStream = zipFile.Open())
                            {
                                await stream.CopyToAsync(zipFileStream);
                            }
                        }
                    }

                    // From here on, each optional document is added only when its id on the order
                    // is non-null. Because ZIP folders exist only through entry paths, a skipped
                    // document leaves no empty folder.
                    if (order.CsrStorageId != null)
                    {
                        using (var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.OrderCsrs, order.CsrStorageId.Value))
                        {
                            // The CSR entry name comes from configuration as is. Unlike the
                            // generated reports further down, no extension is appended.
                            var zipFile = zip.CreateEntry($"{order.Number}/{localizer["Csr"]}/{fileNames.Value.Csr}", appConfig.Value.ZipCompressionLevel);
                            using (var zipFileStream = zipFile.Open())
                            {
                                await stream.CopyToAsync(zipFileStream);
                            }
                        }
                    }

                    // The agreement, its signature and the signed validation agreement all share
                    // the localized "Agreement" folder. Their distinct configured file names keep
                    // them apart.
                    if (order.AgreementStorageId != null)
                    {
                        using (var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.Agreements, order.AgreementStorageId.Value))
                        {
                            var zipFile = zip.CreateEntry($"{order.Number}/{localizer["Agreement"]}/{fileNames.Value.Agreement}", appConfig.Value.ZipCompressionLevel);
                            using (var zipFileStream = zipFile.Open())
                            {
                                await stream.CopyToAsync(zipFileStream);
                            }
                        }
                    }

                    if (order.AgreementSignatureStorageId != null)
                    {
                        using (var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.AgreementSignatures, order.AgreementSignatureStorageId.Value))
                        {
                            var zipFile = zip.CreateEntry($"{order.Number}/{localizer["Agreement"]}/{fileNames.Value.AgreementSignature}", appConfig.Value.ZipCompressionLevel);
                            using (var zipFileStream = zipFile.Open())
                            {
                                await stream.CopyToAsync(zipFileStream);
                            }
                        }
                    }

                    if (order.SignedValidationAgreementStorageId != null)
                    {
                        using (var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.SignedValidationAgreements, order.SignedValidationAgreementStorageId.Value))
                        {
                            var zipFile = zip.CreateEntry($"{order.Number}/{localizer["Agreement"]}/{fileNames.Value.SignedValidationAgreement}", appConfig.Value.ZipCompressionLevel);
                            using (var zipFileStream = zipFile.Open())
                            {
                                await stream.CopyToAsync(zipFileStream);
                            }
                        }
                    }

                    // The dossier is read from the OrderDossier folder and placed under its own
                    // localized "Dossier" folder.
                    if (order.DossierStorageId != null)
                    {
                        using (var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.OrderDossier, order.DossierStorageId.Value))
                        {
                            var zipFile = zip.CreateEntry($"{order.Number}/{localizer["Dossier"]}/{fileNames.Value.Dossier}", appConfig.Value.ZipCompressionLevel);
                            using (var zipFileStream = zipFile.Open())
                            {
                                await stream.CopyToAsync(zipFileStream);
                            }
                        }
                    }

                    // The revocation document is read from RevocationRequestLetters and goes under
                    // the localized "RevokeDocument" folder.
                    if (order.RevocationDocumentStorageId != null)
                    {
                        using (var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.RevocationRequestLetters, order.RevocationDocumentStorageId.Value))
                        {
                            var zipFile = zip.CreateEntry($"{order.Number}/{localizer["RevokeDocument"]}/{fileNames.Value.RevocationRequestLetter}", appConfig.Value.ZipCompressionLevel);
                            using (var zipFileStream = zipFile.Open())
                            {
                                await stream.CopyToAsync(zipFileStream);
                            }
                        }
                    }

                    // The audit trail is generated on demand rather than read from storage. The
                    // generator writes to a stream, so the PDF goes into its own temp blob first
                    // and is then reopened for reading.
                    if (documentGenerator.AuditTrailSupported)
                    {
                        // A second Guid is needed because this blob also lives in Temp. Reusing
                        // fileId would target the archive blob that is still open for writing.
                        var auditTrailFileId = Guid.NewGuid();
                        using (var pdfFile = await blobStorage.OpenWriteAsync(BlobStorageFolders.Temp, auditTrailFileId))
                        {
                            // The write scope closes before the read below opens, so the PDF is
                            // fully written when it is copied.
                            await GenerateAuditTrailAsync(order, pdfFile);
                        }

                        using (var pdfFileStream = await blobStorage.OpenReadAsync(BlobStorageFolders.Temp, auditTrailFileId))
                        {
                            var file = zip.CreateEntry($"{order.Number}/{localizer["AuditTrail"]}/{fileNames.Value.AuditTrail}{".pdf"}", appConfig.Value.ZipCompressionLevel);
                            using (var of = file.Open())
                            {
                                await pdfFileStream.CopyToAsync(of);
                            }
                        }
                    }

                    // // liveness trail 
                    if (order.LivenessSessionId != null)
                    {
                        // The generated trail's own file name is discarded; the entry uses the
                        // configured LivenessTrail name with ".pdf".
                        var (auditTrail, filename, _) = await GetLivenessTrailAsync(order);

                        var file = zip.CreateEntry($"{order.Number}/{localizer["LivenessTrail"]}/{fileNames.Value.LivenessTrail}{".pdf"}", appConfig.Value.ZipCompressionLevel);
                        using (var fileStream = file.Open())
                        {
                            await auditTrail.CopyToAsync(fileStream);
                        }
                    }
                    // if existed in storage, just copy it
                    else if (order.LivenessTrailStorageId != null)
                    {
                        // This stored trail is used only when the order has no liveness session
                        // id. It is copied unchanged and keeps a ".zip" extension under the
                        // LegacyLivenessTrail name.
                        using (var document = await blobStorage.OpenReadAsync(BlobStorageFolders.LivenessTrail, order.LivenessTrailStorageId.Value))
                        {
                            var file = zip.CreateEntry($"{order.Number}/{localizer["LivenessTrail"]}/{fileNames.Value.LegacyLivenessTrail}{".zip"}", appConfig.Value.ZipCompressionLevel);
                            using (var of = file.Open())
                            {
                                await document.CopyToAsync(of);
                            }
                        }
                    }

                    // // face authentication trail 
                    if (order.FaceAuthenticationSessionId != null)
                    {
                        // This check is independent of the liveness branch above, so the face
                        // authentication PDF can sit in the same "LivenessTrail" folder next to
                        // either liveness file.
                        var (auditTrail, filename, _) = await GetFaceAuthenticationTrailAsync(order);

                        var file = zip.CreateEntry($"{order.Number}/{localizer["LivenessTrail"]}/{fileNames.Value.FaceAuthenticationTrail}{".pdf"}", appConfig.Value.ZipCompressionLevel);
                        using (var fileStream = file.Open())
                        {
                            await auditTrail.CopyToAsync(fileStream);
                        }
                    }


                    // pre validation document match trail 
                    if (order.PreValidationDocumentMatchSessionId != null)
                    {
                        // The pre-validation capture trail is generated from the session like the
                        // liveness trail, and the generator's file name is again replaced by the
                        // configured one.
                        var (auditTrail, filename, _) = await GetPreValidationDocumentCaptureTrailAsync(order);

                        var file = zip.CreateEntry($"{order.Number}/{localizer["PreValidationDocumentCaptureTrail"]}/{fileNames.Value.PreValidationDocumentCaptureTrail}{".pdf"}", appConfig.Value.ZipCompressionLevel);
                        using (var fileStream = file.Open())
                        {
                            await auditTrail.CopyToAsync(fileStream);
                        }
                    }

                    // video files
                    {
                        // The stream is declared outside a using because it is opened
                        // conditionally from one of two stores, so it is disposed explicitly after
                        // copying.
                        Stream? video = null;
                        // The encrypted recording takes precedence and is read from
                        // externalBlobStorage. The plain recording is read from blobStorage only
                        // when no encrypted id is set.
                        if (order.ActiveVideoConference?.EncryptedRecordingStorageId is not null)
                        {
                            video = await externalBlobStorage.OpenReadAsync(BlobStorageFolders.VideoConferences, order.ActiveVideoConference.EncryptedRecordingStorageId.Value);
                        }
                        else if (order.ActiveVideoConference?.RecordingStorageId is not null)
                        {
                            video = await blobStorage.OpenReadAsync(BlobStorageFolders.VideoConferences, order.ActiveVideoConference.RecordingStorageId.Value);
                        }

                        if (video is not null)
                        {
                            var file = zip.CreateEntry($"{order.Number}/{localizer["Videoconference"]}/{fileNames.Value.VideoConference}{".mp4"}", appConfig.Value.ZipCompressionLevel);
                            using (var stream = file.Open())
                            {
                                await video.CopyToAsync(stream);
                            }

                            // Disposal happens only inside this branch; when neither id is set,
                            // video stays null and nothing is opened.
                            await video.DisposeAsync();
                        }

                        // Subtitles are checked on their own. A subtitle file is added even when
                        // the order has no recording id.
                        if (order.ActiveVideoConference?.SubtitlesStorageId is not null)
                        {
                            using (var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.VideoConferenceSubtitles, order.ActiveVideoConference.SubtitlesStorageId.Value))
                            {
                                var file = zip.CreateEntry($"{order.Number}/{localizer["Videoconference"]}/{fileNames.Value.VideoConferenceSubtitles}{".vtt"}", appConfig.Value.ZipCompressionLevel);
                                using (var fileStream = file.Open())
                                {
                                    await stream.CopyToAsync(fileStream);
                                }
                            }
                        }
                    }

                    // The video identification report and video share the localized
                    // "VideoIdentification" folder, as a PDF and an MP4.
                    if (order.VideoIdentificationReportBlobId != null)
                    {
                        using (var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.VideoIdentificationReports, order.VideoIdentificationReportBlobId.Value))
                        {
                            var file = zip.CreateEntry($"{order.Number}/{localizer["VideoIdentification"]}/{fileNames.Value.VideoIdentificationReport}{".pdf"}", appConfig.Value.ZipCompressionLevel);
                            using (var fileStream = file.Open())
                            {
                                await stream.CopyToAsync(fileStream);
                            }
                        }
                    }

                    if (order.VideoIdentificationBlobId != null)
                    {
                        // This stream is opened without a using block and closed by the
                        // DisposeAsync call after the copy.
                        var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.VideoIdentifications, order.VideoIdentificationBlobId.Value);
                        var file = zip.CreateEntry($"{order.Number}/{localizer["VideoIdentification"]}/{fileNames.Value.VideoIdentification}{".mp4"}", appConfig.Value.ZipCompressionLevel);
                        using (var fileStream = file.Open())
                        {
                            await stream.CopyToAsync(fileStream);
                        }

                        await stream.DisposeAsync();
                    }

                    if (order.SafSearchByOrderDataStorageId != null)
                    {
                        // The stored SAF id only decides whether the report is included. The PDF
                        // is regenerated from the order into a fresh temp blob, and that blob is
                        // then copied in.
                        var reportFileId = Guid.NewGuid();
                        using (var pdfFile = await blobStorage.OpenWriteAsync(BlobStorageFolders.Temp, reportFileId))
                        {
                            await GenerateSafReportByOrderDataAsync(order, pdfFile);
                        }

                        using (var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.Temp, reportFileId))
                        {
                            var file = zip.CreateEntry($"{order.Number}/{localizer["SafReport"]}/{fileNames.Value.SafSearchReportByOrderData}{".pdf"}", appConfig.Value.ZipCompressionLevel);
                            using (var fileStream = file.Open())
                            {
                                await stream.CopyToAsync(fileStream);
                            }
                        }
                    }

                    if (order.SafSearchByQueryStorageId != null)
                    {
                        // The query-based report follows the same write-then-read temp blob
                        // pattern. It shares the "SafReport" folder with the order-data report
                        // under a different configured name.
                        var reportFileId = Guid.NewGuid();
                        using (var pdfFile = await blobStorage.OpenWriteAsync(BlobStorageFolders.Temp, reportFileId))
                        {
                            await GenerateSafReportByQueryAsync(order, pdfFile);
                        }

                        using (var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.Temp, reportFileId))
                        {

                            var file = zip.CreateEntry($"{order.Number}/{localizer["SafReport"]}/{fileNames.Value.SafSearchReportByQuery}{".pdf"}", appConfig.Value.ZipCompressionLevel);
                            using (var fileStream = file.Open())
                            {
                                await stream.CopyToAsync(fileStream);
                            }
                        }
                    }

                    {
                        // Every validation document of the order is listed, but only those that
                        // pass CanGenerateReport produce an entry.
                        var documents = await documentValidationRepository.ListByOrderAsync(order, true, true);

                        foreach (var document in documents)
                        {
                            if (!document.CanGenerateReport())
                            {
                                continue;
                            }

                            // Here the entry name is the file name returned by the report
                            // generator. If two documents yield the same name, the archive holds
                            // two entries with that path.
                            var (auditTrail, filename, _) = await documentValidationService.GenerateDocumentValidationReportAsync(document);

                            var file = zip.CreateEntry($"{order.Number}/{localizer["DocumentValidation"]}/{filename}{".pdf"}", appConfig.Value.ZipCompressionLevel);

                            using (var fileStream = file.Open())
                            {
                                await auditTrail.CopyToAsync(fileStream);
                            }
                        }
                    }

                    // NorletraPSBio reports exist only on BrazilOrder. Each is included when its own
                    // blob id is set, and both go in the same folder under the generator's file
                    // name.
                    if (order is BrazilOrder brazilOrder)
                    {
                        if (brazilOrder.NorletraPSBioDataBlobId is not null)
                        {
                            var (auditTrail, filename, _) = await GenerateNorletraPSBioReportAsync(brazilOrder);

                            var file = zip.CreateEntry($"{order.Number}/{localizer["NorletraPSBioReport"]}/{filename}{".pdf"}", appConfig.Value.ZipCompressionLevel);

                            using (var fileStream = file.Open())
                            {
                                await auditTrail.CopyToAsync(fileStream);
                            }
                        }

                        if (brazilOrder.NorletraPSBioCpfExistsDataBlobId is not null)
                        {
                            // This report is independent of the one above: an order with both ids
                            // set gets two PDFs in the same folder.
                            var (auditTrail, filename, _) = await GenerateNorletraPSBioCpfExistsReportAsync(brazilOrder);

                            var file = zip.CreateEntry($"{order.Number}/{localizer["NorletraPSBioReport"]}/{filename}{".pdf"}", appConfig.Value.ZipCompressionLevel);

                            using (var fileStream = file.Open())
                            {
                                await auditTrail.CopyToAsync(fileStream);
                            }
                        }
                    }
                }
            }
        }

        // The link path embeds both the order number and fileId, and accessTicketProvider turns
        // that path into the download location. The offered file name is always the order number
        // plus ".zip".
        return new GenerateZipFileResponse
        {
            File = new FileModel
            {
                Id = fileId,
                Location = accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/zip-file/{fileId}"),
                Name = $"{order.Number}.zip",
                ContentType = "application/zip",
            }
        };
    }
}
