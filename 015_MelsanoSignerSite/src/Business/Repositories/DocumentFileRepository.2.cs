/*
 * Reads and creates DocumentFile records through the EF Core context. Lookups filter by id, by the
 * stored type code, by parent document or by access key. The required variants turn a missing row
 * into an error built by ExceptionBuilder, while the plain variants return null or an empty list.
 * Key lookups first pass the caller's IP address to the throttling service. Creation builds
 * entities from upload or import models plus a dictionary of blob info and keys indexed by file
 * id, and can inspect PDFs for existing signatures. The new entities are only added to the
 * context, so the caller must save changes.
 */
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Api;
using Microsoft.EntityFrameworkCore;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Business.Util;
using Melsano.Spa.Engine;
using Melsano.Signer.Api.Pagination;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Api.Documents;
using Melsano.Pki.Pades;
using Melsano.Pki;

namespace Melsano.Signer.Site.Business.Repositories
{
    public class DocumentFileRepository
    {
        private readonly AppDbContext dbContext;
        private readonly ExceptionBuilder exception;
        /// <summary>
        /// Used only to read uploaded PDFs when checking them for existing signatures.
        /// </summary>
        private readonly BlobStorage blobStorage;
        /// <summary>
        /// Consulted on every key lookup, before the key is parsed or queried.
        /// </summary>
        private readonly ThrottlingService throttlingService;

        public DocumentFileRepository(
            AppDbContext dbContext,
            ExceptionBuilder exception,
            BlobStorage blobStorage,
            ThrottlingService throttlingService)
        {
            this.dbContext = dbContext;
            this.exception = exception;
            this.blobStorage = blobStorage;
            this.throttlingService = throttlingService;
        }

        /// <summary>
        /// Throws ApiException if not found
        /// </summary>
        public async Task<DocumentFile> SelectByIdAsync(Guid id)
        {
            var df = await dbContext.DocumentFiles
                .FirstOrDefaultAsync(df => df.Id == id)
                ?? throw exception
                    .Api(ErrorCodes.DocumentFileNotFound);

            return df;
        }

        /// <summary>
        /// Queries for a document file with given ID and type.
        /// Throws ApiException if not found.
        /// </summary>
        public async Task<DocumentFile> SelectByIdAndTypeAsync(Guid id, DocumentFileTypes type)
        {
            // The column holds the enum's encoded code, so the type is converted with EnumEncoding
            // before the comparison.
            var typeCode = EnumEncoding.GetCode(type);

            var df = await dbContext.DocumentFiles
                .FirstOrDefaultAsync(df => df.Id == id && df.TypeCode == typeCode)
                ?? throw exception
                    .Api(ErrorCodes.DocumentFileNotFound);

            return df;
        }

        /// <summary>
        /// Queries for a document file by key.
        /// Throws ApiException if not found.
        /// </summary>
        public async Task<DocumentFile> SelectByKeyRequiredAsync(string key, string ipAddress)
        {
            // Delegates with includeDocument left false, so the Document navigation is not loaded;
            // the key is echoed in the error details.
            var df = await SelectByKeyAsync(key, ipAddress)
                ?? throw exception
                    .Api(ErrorCodes.DocumentFileNotFoundByKey, new
                    {
                        key = key,
                    });

            return df;
        }

        /// <summary>
        /// Queries for a document file by key.
        /// Returns null if not found.
        /// </summary>
        public async Task<DocumentFile?> SelectByKeyAsync(
            string key,
            string ipAddress,
            bool includeDocument = false)
        {
            // Throttling is invoked before the key is parsed or queried, so it is reached on every
            // call, including calls whose key fails to parse or matches nothing.
            throttlingService
                .ProtectDocumentKeyQuery(ipAddress);

            // The stored Key is compared with the parsed form, not with the raw string the caller
            // supplied.
            var keyParsed = CodeGenerator.Parse(key);

            // CreatedBy is always loaded; the Document navigation is loaded only when
            // includeDocument is true.
            var q = dbContext.DocumentFiles
                .Include(df => df.CreatedBy)
                .AsQueryable();

            if (includeDocument)
            {
                q = q.Include(d => d.Document);
            }

            var df = await q
                .FirstOrDefaultAsync(df => df.Key == keyParsed);

            return df;
        }

        public async Task<List<DocumentFile>> SelectByDocumentIdAsync(Guid id)
        {
            // Returns an empty list rather than an error when the document has no files.
            var files = await dbContext.DocumentFiles
                .Where(df => df.DocumentId == id)
                .ToListAsync();

            return files;
        }

        public async Task<List<DocumentFile>> SelectByDocumentIdAndTypeAsync(Guid id, DocumentFileTypes type)
        {
            var typeCode = EnumEncoding.GetCode<DocumentFileTypes>(type);
            var files = await dbContext.DocumentFiles
                .Where(df => df.DocumentId == id && df.TypeCode == typeCode)
                .ToListAsync();

            return files;
        }

        /// <summary>
        /// Throws ApiException if not found
        /// </summary>
        public async Task<DocumentFile> SelectByIdDocumentTypeAsync(Guid id, Guid documentId, DocumentFileTypes type)
        {
            var typeCode = EnumEncoding.GetCode(type);

            // All three conditions must match, so a file that exists under another document or
            // type yields the same not-found error as a missing one.
            var df = await dbContext.DocumentFiles
                .FirstOrDefaultAsync(df => df.Id == id && df.DocumentId == documentId && df.TypeCode == typeCode)
                ?? throw exception
                    .Api(ErrorCodes.DocumentFileNotFound);

            return df;
        }

        public Task<List<DocumentFile>> CreateAsync(
            Document doc,
            Agent agent,
            DocumentFileTypes type,
            List<FileUploadModel> files,
            Dictionary<string, (Commons.BlobStorage.BlobInfo, string)> filesDictionary)
        {
            // Wraps each upload as a DocumentFileDto tied to the Uploads folder and turns on
            // signature detection, which the DTO overload otherwise leaves off.
            return CreateAsync(
                doc, agent, type,
                files.ConvertAll(f => new DocumentFileDto(f, BlobStorageFolders.Uploads)),
                filesDictionary,
                true);
        }

        public async Task<List<DocumentFile>> CreateAsync(
            Document doc,
            Agent agent,
            DocumentFileTypes type,
            List<DocumentFileDto> docFiles,
            Dictionary<string, (Commons.BlobStorage.BlobInfo, string)> filesDictionary,
            bool checkIfSigned = false)
        {
            var createdFiles = new List<DocumentFile>();

            foreach (var docFile in docFiles)
            {
                var file = docFile.File;

                var isSigned = false;
                // Signature detection applies only to PDFs and only when requested; every other
                // file is created as unsigned.
                if (checkIfSigned && file.ContentType == "application/pdf")
                {
                    // The dictionary indexer throws KeyNotFoundException if the file id has no
                    // entry, and create relies on the same entry.
                    var docInfo = filesDictionary[file.Id].Item1;

                    try
                    {
                        // The blob is read from the Documents folder using the stored name taken
                        // from the dictionary entry.
                        var s = await blobStorage.GetAsync(BlobStorageFolders.Documents, docInfo.Name);
                        // A file with at least one signer is marked signed. An InvalidPdfException
                        // is swallowed, so a malformed PDF is stored as unsigned, while any other
                        // exception propagates and stops the whole batch.
                        var sig = PadesSignature.Open(s);
                        isSigned = sig.Signers.Any();
                    }
                    catch (InvalidPdfException) {}
                }

                createdFiles.Add(create(
                    file,
                    isSigned,
                    type,
                    docFile.StartPage,
                    docFile.NumberPages,
                    doc,
                    agent,
                    filesDictionary));
            }
            // Entities are only tracked here, and EF Core writes them on the caller's next
            // SaveChanges. Because this runs after the loop, an exception inside the loop leaves
            // none of the batch added.
            await dbContext.DocumentFiles.AddRangeAsync(createdFiles);

            return createdFiles;
        }

        /// <summary>
        /// Builds one entity from an upload. Size, checksum and storage id come from the blob info
        /// (Item1), and the access key from Item2 of the dictionary entry for file.Id. Each call
        /// assigns a fresh Guid, and the creation date falls back to the server's current local
        /// time when none is given.
        /// </summary>
        private DocumentFile create(
            FileUploadModel file,
            bool isSigned,
            DocumentFileTypes type,
            int? startPage,
            int? numberPages,
            Document doc,
            Agent agent,
            Dictionary<string, (Commons.BlobStorage.BlobInfo, string)> filesDictionary,
            DateTimeOffset? creationDate = null)
        {
            var blobInfo = filesDictionary[file.Id].Item1;
            var key = filesDictionary[file.Id].Item2;

            return new DocumentFile
            {
                Id = Guid.NewGuid(),
                Key = key,
                IsSigned = isSigned,
                Name = file.DisplayName,
                Filename = file.Name,
                FileSize = blobInfo.Length,
                ChecksumMd5 = blobInfo.Checksum,
                FileStorageId = blobInfo.Name,
                CreationDate = creationDate ?? DateTimeOffset.Now,
                MimeType = file.ContentType,

                CreatedById = agent.Id,
                DocumentId = doc.Id,
                Type = type,
                StartPage = startPage,
                NumberPages = numberPages,
            };
        }

        public async Task<List<DocumentFile>> ImportEnvelopeFilesAsync(
            List<EnvelopeFileImportModel> files,
            Document doc,
            Agent agent,
            Dictionary<string, (Commons.BlobStorage.BlobInfo, string)> filesDictionary)
        {
            // Imported files keep their own IsSigned flag and CreationDate instead of being
            // inspected or stamped with the current time, and are always typed EnvelopePart.
            var createdFiles = files.ConvertAll(f => create(
                f,
                f.IsSigned,
                DocumentFileTypes.EnvelopePart,
                f.StartPage,
                f.NumberPages,
                doc,
                agent,
                filesDictionary,
                f.CreationDate));

            // As in CreateAsync, the entities are only added to the context and are saved by the
            // caller.
            await dbContext.DocumentFiles.AddRangeAsync(createdFiles);

            return createdFiles;
        }
    }
}
