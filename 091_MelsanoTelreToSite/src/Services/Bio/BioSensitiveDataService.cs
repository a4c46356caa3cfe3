/*
 * Turns references to stored biometric data (face images, identification document images and
 * files, session data blobs) into relative URLs, and later resolves those URLs back into blob
 * content. Each GetUrlFrom method builds a BioSensitiveDataTicket holding a source kind, a source
 * id and a data type, gets a session id for it from _apiSessionProvider, and puts that id in a
 * query string. GetDataAsync takes the id back, gets the ticket from the provider, and
 * getDataAsync picks the repository by source type and the blob by data type. Higher-level methods
 * use these URLs to build sensitive-data models for FaceTec attempts and FortFace sessions, plus a
 * JSON dump of ID scan attempt data.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.Bio.Storage;
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.FortFace;
using System;
using System.Threading.Tasks;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Services.FaceTec;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Melsano.TelreTo.Site.Services.Bio
{
    public class BioSensitiveDataService
    {
        private ILogger<BioSensitiveDataService> _logger;
        private ApiSessionProvider _apiSessionProvider;
        private FaceTecRepository _faceTecRepository;
        private FaceTecService _faceTecService;
        private FortFaceRepository _fortFaceRepository;
        private BioSessionsRepository _bioSessionsRepository;
        private BioSubjectsRepository _bioSubjectsRepository;
        private BioIdentificationDocumentsRepository _bioIdentificationDocumentsRepository;
        private FortFaceService _fortFaceService;

        public BioSensitiveDataService(
            ILogger<BioSensitiveDataService> logger,
            ApiSessionProvider apiSessionProvider,
            FaceTecRepository faceTecRepository,
            FaceTecService faceTecService,
            FortFaceRepository fortFacRepository,
            FortFaceService fortFaceService,
            BioSessionsRepository bioSessionsRepository,
            BioSubjectsRepository bioSubjectsRepository,
            BioIdentificationDocumentsRepository bioIdentificationDocumentsRepository
        )
        {
            _logger = logger;
            _apiSessionProvider = apiSessionProvider;
            _faceTecRepository = faceTecRepository;
            _faceTecService = faceTecService;
            _fortFaceRepository = fortFacRepository;
            _fortFaceService = fortFaceService;
            _bioSessionsRepository = bioSessionsRepository;
            _bioSubjectsRepository = bioSubjectsRepository;
            _bioIdentificationDocumentsRepository = bioIdentificationDocumentsRepository;
        }

        /// <summary>
        /// The ticket points at the session itself. The data type is only checked when the URL is
        /// fetched: getFromResultDataAsync accepts the five captured face and document types, and
        /// any other type throws NotImplementedException at that point, not here.
        /// </summary>
        public string GetUrlFromResultData(BioSession session, BioSensitiveDataTypes dataType)
        {
            return GetUrlFromTicket(new BioSensitiveDataTicket
            {
                Type = dataType,
                SourceId = session.Id,
                SourceType = BioSensitiveDataSources.BioSessionResultBlob,
            });
        }

        /// <summary>
        /// The source type and the data type are both BioSessionDataBlob, which is the only pairing
        /// the data-blob overload of getDataAsync accepts.
        /// </summary>
        public string GetUrlFromDataBlob(BioSessionDataBlob dataBlob)
        {
            return GetUrlFromTicket(new BioSensitiveDataTicket
            {
                SourceId = dataBlob.Id,
                SourceType = BioSensitiveDataSources.BioSessionDataBlob,
                Type = BioSensitiveDataTypes.BioSessionDataBlob,
            });
        }

        public string GetUrlFromBioSubjectFaceImage(BioSubjectFaceImage faceImage)
            => GetUrlFromBioSubjectFaceImageId(faceImage.Id);

        /// <summary>
        /// Lets callers that hold only the id get a URL without loading the BioSubjectFaceImage
        /// entity.
        /// </summary>
        public string GetUrlFromBioSubjectFaceImageId(Guid faceImageId)
        {
            return GetUrlFromTicket(new BioSensitiveDataTicket
            {
                SourceId = faceImageId,
                SourceType = BioSensitiveDataSources.BioSubjectFaceImage,
                Type = BioSensitiveDataTypes.BioSubjectFaceImage,
            });
        }

        /// <summary>
        /// The ticket names the attempt, so the image is read later through
        /// _faceTecService.GetCapturedFaceImageAsync.
        /// </summary>
        public string GetUrlFromFaceCapturedOnFaceTecAttempt(FaceTecAttempt attempt)
        {
            return GetUrlFromTicket(new BioSensitiveDataTicket
            {
                SourceId = attempt.Id,
                SourceType = BioSensitiveDataSources.FaceTecAttempt,
                Type = BioSensitiveDataTypes.CapturedFaceImage
            });
        }

        /// <summary>
        /// When fetched, the image comes from _fortFaceService.LoadLastCapturedFaceImageAsync. Any
        /// data type other than CapturedFaceImage would throw NotImplementedException.
        /// </summary>
        public string GetUrlFromFaceCapturedOnFortFaceSession(FortFaceSession session)
        {
            return GetUrlFromTicket(new BioSensitiveDataTicket
            {
                SourceId = session.Id,
                SourceType = BioSensitiveDataSources.FortFaceSession,
                Type = BioSensitiveDataTypes.CapturedFaceImage
            });
        }

        /// <summary>
        /// Throws InvalidOperationException when IdentificationDocument or its Id is null. A URL is
        /// built only for each part that is non-null on the loaded reference, so missing parts stay
        /// null. All four tickets share the document id and differ only in Type.
        /// GetDocumentSensitiveData, by contrast, points its tickets at the originating FaceTec
        /// attempt.
        /// </summary>
        public BioSensitiveIdentificationDocumentDataModel GetUrlFromIdentificationDocument(LoadedIdentificationDocumentReference document)
        {
            if(document.IdentificationDocument?.Id == null)
                throw new InvalidOperationException();

            return new()
            {
                BackImageUrl = document.Back == null ? null : GetUrlFromTicket(new BioSensitiveDataTicket
                {
                    SourceId = document.IdentificationDocument.Id,
                    SourceType = BioSensitiveDataSources.BioSubjectIdentificationDocument,
                    Type = BioSensitiveDataTypes.CapturedDocumentBackImage
                }),
                FrontImageUrl = document.Front == null ? null : GetUrlFromTicket(new BioSensitiveDataTicket
                {
                    SourceId = document.IdentificationDocument.Id,
                    SourceType = BioSensitiveDataSources.BioSubjectIdentificationDocument,
                    Type = BioSensitiveDataTypes.CapturedDocumentFrontImage
                }),
                FaceCropImageUrl = document.FaceCrop == null ? null : GetUrlFromTicket(new BioSensitiveDataTicket
                {
                    SourceId = document.IdentificationDocument.Id,
                    SourceType = BioSensitiveDataSources.BioSubjectIdentificationDocument,
                    Type = BioSensitiveDataTypes.CapturedDocumentFaceCropImage
                }),
                FileUrl = document.File == null ? null : GetUrlFromTicket(new BioSensitiveDataTicket
                {
                    SourceId = document.IdentificationDocument.Id,
                    SourceType = BioSensitiveDataSources.BioSubjectIdentificationDocument,
                    Type = BioSensitiveDataTypes.CapturedDocumentFile
                }),
            };
        }

        /// <summary>
        /// The result is a site-relative path. Uri.EscapeDataString percent-encodes the session id,
        /// so characters such as '+', '/' or '=' survive as a query value; for example, "a+b/c"
        /// becomes "a%2Bb%2Fc".
        /// </summary>
        public string GetUrlFromTicket(BioSensitiveDataTicket ticket)
        {
            var sessionId = _apiSessionProvider.CreateBioSensitiveDataSession(ticket);
            return "/api/bio/sensitive-data?t=" + Uri.EscapeDataString(sessionId);
        }

        /// <summary>
        /// Reverses GetUrlFromTicket: the value of the t query parameter comes in and the blob for
        /// its ticket goes out.
        /// </summary>
        public async Task<BlobModel?> GetDataAsync(string session)
        {
            // This call sits outside the try block, so any exception it raises reaches the caller
            // unwrapped, without the added context.
            var ticket = _apiSessionProvider.ValidateAndGetBioSensitiveDataTicket(session);
            BlobModel? blobData;
            try
            {
                blobData = await getDataAsync(ticket);
            }
            catch (Exception ex)
            {
                // Wraps every loading failure, including NotImplementedException and
                // NotSupportedException from the dispatchers, in an exception whose message names
                // the data type, source type and source id. The original is kept as the inner
                // exception.
                throw new($"An error occurred while getting {ticket.Type} from {ticket.SourceType}: {ticket.SourceId}", ex);
            }
            // A null result, such as from a version-0 blob, is treated like empty content: it is
            // logged as a warning and then thrown. Callers therefore never receive a null or empty
            // blob. This exception is thrown after the try block, so it is not wrapped.
            if (blobData is null || blobData.Content.IsNullOrEmpty())
            {
                _logger.LogWarning("Empty data result from {DataSourceType}: {DataSourceId}, type: {DataType}", ticket.SourceType, ticket.SourceId, ticket.Type);
                throw new InvalidOperationException();
            }
            return blobData;
        }

        /// <summary>
        /// Dispatches on the source kind: it loads the owning entity by SourceId, then hands it to
        /// the overload that matches its type. An unknown source kind throws
        /// NotImplementedException.
        /// </summary>
        private async Task<BlobModel?> getDataAsync(BioSensitiveDataTicket ticket)
        {
            switch (ticket.SourceType)
            {
                case BioSensitiveDataSources.FortFaceSession:
                {
                    var fortFaceSession = await _fortFaceRepository.GetSessionByIdAsync(ticket.SourceId);
                    return await getDataAsync(fortFaceSession, ticket.Type);
                }
                case BioSensitiveDataSources.FaceTecAttempt:
                {
                    var faceTecAttempt = await _faceTecRepository.GetAttemptByIdAsync(ticket.SourceId);
                    return await getDataAsync(faceTecAttempt, ticket.Type);
                }
                case BioSensitiveDataSources.BioSessionDataBlob:
                {
                    var dataBlob = await _bioSessionsRepository.GetDataBlobByIdAsync(ticket.SourceId, false);
                    return await getDataAsync(dataBlob, ticket.Type);
                }
                case BioSensitiveDataSources.BioSessionResultBlob:
                {
                    var session = await _bioSessionsRepository.GetByIdAsync(ticket.SourceId);
                    return await getFromResultDataAsync(session, ticket.Type);
                }
                case BioSensitiveDataSources.BioSubjectFaceImage:
                {
                    var faceImage = await _bioSubjectsRepository.GetFaceByIdAsync(ticket.SourceId);
                    return await getDataAsync(faceImage, ticket.Type);
                }
                case BioSensitiveDataSources.BioSubjectIdentificationDocument:
                {
                    // The identification document source uses GetRequiredByIdAsync, unlike the
                    // other branches, which use plain getters.
                    var document = await _bioIdentificationDocumentsRepository.GetRequiredByIdAsync(ticket.SourceId);
                    return await getDataAsync(document, ticket.Type);
                }
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// A ResultBlobVersion of 0 returns null before any result data is read.
        /// </summary>
        private async Task<BlobModel?> getFromResultDataAsync(BioSession session, BioSensitiveDataTypes dataType)
        {
            if (session.ResultBlobVersion == 0)
                return null;
            
            var resultData = await _bioSessionsRepository.GetBioSessionResultDataAsync(session);

            // When FaceData or DocumentData is null, the ?. operator returns null instead of
            // throwing. GetDataAsync then reports that null as empty data.
            return dataType switch
            {
                BioSensitiveDataTypes.CapturedFaceImage => resultData.FaceData?.FaceImage,
                BioSensitiveDataTypes.CapturedDocumentFrontImage => resultData.DocumentData?.FrontImage,
                BioSensitiveDataTypes.CapturedDocumentBackImage => resultData.DocumentData?.BackImage,
                BioSensitiveDataTypes.CapturedDocumentFaceCropImage => resultData.DocumentData?.FaceCropImage,
                BioSensitiveDataTypes.CapturedDocumentFile => resultData.DocumentData?.File,
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Reads the stored document data once and picks one of its four parts. Face image and
        /// data-blob types throw NotImplementedException.
        /// </summary>
        private async Task<BlobModel?> getDataAsync(BioIdentificationDocument document, BioSensitiveDataTypes dataType)
        {
            BioIdentificationDocumentStorageData documentData = await _bioIdentificationDocumentsRepository.GetDocumentDataAsync(document);
            return dataType switch
            {
                BioSensitiveDataTypes.CapturedDocumentBackImage => documentData.BackImage,
                BioSensitiveDataTypes.CapturedDocumentFrontImage => documentData.FrontImage,
                BioSensitiveDataTypes.CapturedDocumentFaceCropImage => documentData.FaceCropImage,
                BioSensitiveDataTypes.CapturedDocumentFile => documentData.File,
                _ => throw new NotImplementedException()
            };
        }

        private async Task<BlobModel?> getDataAsync(FortFaceSession session, BioSensitiveDataTypes dataType)
        {
            if (dataType == BioSensitiveDataTypes.CapturedFaceImage)
                return await _fortFaceService.LoadLastCapturedFaceImageAsync(session);

            throw new NotImplementedException();
        }

        /// <summary>
        /// Each supported type costs one service call. The four document types map to the matching
        /// IdentificationDocumentParts value.
        /// </summary>
        private async Task<BlobModel?> getDataAsync(FaceTecAttempt attempt, BioSensitiveDataTypes dataType)
        {
            return dataType switch
            {
                BioSensitiveDataTypes.CapturedFaceImage => await _faceTecService.GetCapturedFaceImageAsync(attempt),
                BioSensitiveDataTypes.CapturedDocumentFaceCropImage => await _faceTecService.GetCapturedDocumentPartAsync(attempt, IdentificationDocumentParts.FaceCrop),
                BioSensitiveDataTypes.CapturedDocumentFrontImage => await _faceTecService.GetCapturedDocumentPartAsync(attempt, IdentificationDocumentParts.Front),
                BioSensitiveDataTypes.CapturedDocumentBackImage => await _faceTecService.GetCapturedDocumentPartAsync(attempt, IdentificationDocumentParts.Back),
                BioSensitiveDataTypes.CapturedDocumentFile => await _faceTecService.GetCapturedDocumentPartAsync(attempt, IdentificationDocumentParts.File),
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// The version check comes before the type check. Version 0 returns null, version 1 loads
        /// the content through LoadDataBlobV1Async and keeps the entity's ContentType, and any
        /// other version (for example 2) throws NotImplementedException whatever the requested type
        /// is.
        /// </summary>
        private async Task<BlobModel?> getDataAsync(BioSessionDataBlob dataBlob, BioSensitiveDataTypes dataType)
        {
            if (dataBlob.Version == 0)
                return null;
            if (dataBlob.Version != 1)
                throw new NotImplementedException();
            
            if (dataType == BioSensitiveDataTypes.BioSessionDataBlob)
            {
                return new()
                {
                    ContentType = dataBlob.ContentType,
                    Content = await _bioSessionsRepository.LoadDataBlobV1Async(dataBlob)
                };
            }

            // The version is supported but the data type is not, which gives a different exception
            // type from the version failure above.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Accepts only BioSubjectFaceImage. Any other type throws NotSupportedException.
        /// </summary>
        private async Task<BlobModel?> getDataAsync(BioSubjectFaceImage faceImage, BioSensitiveDataTypes dataType)
        {
            if (dataType == BioSensitiveDataTypes.BioSubjectFaceImage)
                return await _bioSubjectsRepository.GetFaceImageAsync(faceImage);
            
            throw new NotSupportedException();
        }

        /// <summary>
        /// A null reference gives a null model, not an empty one. With a non-null reference, each
        /// URL can still be null on its own, depending on getDocumentSensitiveDataPartTicket.
        /// </summary>
        public BioSensitiveIdentificationDocumentDataModel? GetDocumentSensitiveData(LoadedIdentificationDocumentReference? document)
        {
            if (document is not null)
            {
                return new()
                {
                    FrontImageUrl = getDocumentSensitiveDataPartUrl(document.Front, BioSensitiveDataTypes.CapturedDocumentFrontImage),
                    BackImageUrl = getDocumentSensitiveDataPartUrl(document.Back, BioSensitiveDataTypes.CapturedDocumentBackImage),
                    FaceCropImageUrl = getDocumentSensitiveDataPartUrl(document.FaceCrop, BioSensitiveDataTypes.CapturedDocumentFaceCropImage),
                    FileUrl = getDocumentSensitiveDataPartUrl(document.File, BioSensitiveDataTypes.CapturedDocumentFile),
                };
            }
            return null;
        }

        private string? getDocumentSensitiveDataPartUrl(
            LoadedIdentificationDocumentPart? part,
            BioSensitiveDataTypes type)
        {
            // Asks for a URL only when a ticket exists, so parts with no usable source never
            // create a provider session.
            var ticket = getDocumentSensitiveDataPartTicket(part, type);
            if (ticket is not null)
                return GetUrlFromTicket(ticket);
            return null;
        }

        /// <summary>
        /// A ticket is produced only when the part exists, has an origin FaceTec attempt with an
        /// id, and its blob content has at least one byte. The Content?.Length &gt; 0 check is
        /// false when Blob or Content is null. The ticket names the attempt as its source, so the
        /// bytes are fetched again through _faceTecService when the URL is used.
        /// </summary>
        private BioSensitiveDataTicket? getDocumentSensitiveDataPartTicket(
            LoadedIdentificationDocumentPart? part,
            BioSensitiveDataTypes type)
        {
            // Currently, we don't have sensitive data from BioIdentificationDocument, only FaceTecAttempt

            if (part is not null && part.OriginFaceTecAttempt?.Id is not null)
                if (part.Blob?.Content?.Length > 0)
                    return new BioSensitiveDataTicket
                    {
                        SourceId = part.OriginFaceTecAttempt.Id,
                        SourceType = BioSensitiveDataSources.FaceTecAttempt,
                        Type = type,
                    };
            return null;
        }

        /// <summary>
        /// If JsonStorageBlobVersion is 0 or less, the model comes back with nothing filled in.
        /// Otherwise the liveness and ID scan branches are checked on their own, so a session type
        /// that has both fills in both.
        /// </summary>
        public async Task<FaceTecAttemptSensitiveDataModel> GetSensitiveDataFromFaceTecAttemptAsync(FaceTecAttempt attempt)
        {
            var sensitiveData = new FaceTecAttemptSensitiveDataModel();

            if (attempt.JsonStorageBlobVersion > 0)
            {
                if (attempt.Session.Type.HasLiveness3d())
                {
                    // Check if the session has 3d liveness
                    sensitiveData.Face = new BioSensitiveFaceDataModel
                    {
                        ImageUrl = GetUrlFromFaceCapturedOnFaceTecAttempt(attempt)
                    };
                }

                if (attempt.Session.Type.HasIdScan())
                {
                    // Check if the session has id scan

                    var documentPart = await _faceTecService.GetCapturedDocumentPartsOnSingleAttemptAsync(attempt.Session, attempt);
                    // documentPart may be null, in which case Document becomes null and
                    // FaceTecDocumentData is skipped through the ?. operator.
                    sensitiveData.Document = GetDocumentSensitiveData(documentPart);
                    sensitiveData.FaceTecDocumentData = documentPart?.FaceTecDocumentData;

                    // The decision is copied straight from the attempt, with no further storage
                    // read.
                    sensitiveData.IdScanDecision = attempt.IdScanDecision;

                    // This makes a second service call, separate from the document parts above,
                    // and its result is turned into a JSON dump.
                    var attemptData = await _faceTecService.GetIdScanAttemptStorageDataAsync(attempt);
                    sensitiveData.IdScanAttemptData = BuildIdScanAttemptDump(attemptData);
                }
            }

            return sensitiveData;
        }

        /// <summary>
        /// Strips out the DocumentData as it is rendered separately and refines some structure in a JObject instance.
        /// </summary>
        public static JObject? BuildIdScanAttemptDump(IFaceTecIdScanAttemptStorageData? attemptData)
        {
            // No attempt data gives a null dump, not an empty object.
            if (attemptData == null)
                return null;

            // A new serializer is built on every call. The camel-case naming strategy is why the
            // key removed below is spelled "documentData". StringEnumConverter writes enum values
            // as their names instead of numbers.
            var jsonSerializer = JsonSerializer.Create(
            new JsonSerializerSettings
            {
                Converters = { new BinaryFieldPlaceholderJsonConverter(), new StringEnumConverter() },
                ContractResolver = new DefaultContractResolver() { NamingStrategy = new CamelCaseNamingStrategy() },
            });

            // The serializer settings apply to every nested object, so the converters and
            // camel-casing apply throughout the dump.
            var attemptDataPlainJson = JObject.FromObject(attemptData, jsonSerializer);
            // The key is removed after serialization. JObject.Remove returns false without
            // throwing when the key is absent, so attempt data without document data is handled
            // the same way.
            attemptDataPlainJson.Remove("documentData");
            return attemptDataPlainJson;
        }


        /// <summary>
        /// Synchronous and free of repository calls. A face URL is added only for a Capture action
        /// whose JsonStorageBlobVersion is above 0; otherwise an empty model is returned.
        /// </summary>
        public BioSessionSensitiveDataModel GetSensitiveDataFromFortFaceSession(FortFaceSession fortFaceSession)
        {
            var sensitiveData = new BioSessionSensitiveDataModel();

            if (fortFaceSession.Action == FortFaceActions.Capture && fortFaceSession.JsonStorageBlobVersion > 0)
            {
                sensitiveData.Face = new BioSensitiveFaceDataModel
                {
                    ImageUrl = GetUrlFromFaceCapturedOnFortFaceSession(fortFaceSession)
                };
            }

            return sensitiveData;
        }
    }
}
