/*
 * Reads and stages DocumentFile records, the files attached to a document, through the EF Core
 * context. Lookups by id, type, owning document or public key either return null or an empty list,
 * or throw an API error from ExceptionBuilder when a required single record is missing. Both
 * creation paths need a filesDictionary keyed by each file's Id that already holds the stored blob
 * info and key, which create copies into the new entity. New entities are only added to the
 * context with AddRangeAsync, so they reach the database when the caller saves changes.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Pki.Pades;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Business.Repositories;

public class DocumentFileRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;
    private readonly BlobStorage blobStorage;
    private readonly ThrottlingService throttlingService;

    public DocumentFileRepository(AppDbContext dbContext, ExceptionBuilder exception, BlobStorage blobStorage, ThrottlingService throttlingService)
    {
        this.dbContext = dbContext;
        this.exception = exception;
        this.blobStorage = blobStorage;
        this.throttlingService = throttlingService;
    }

    public async Task<DocumentFile> SelectByIdAsync(Guid id)
    {
        DocumentFile? docFile = await dbContext.DocumentFiles
            .FirstOrDefaultAsync(df => df.Id == id);

        // A missing id surfaces as FILE_NOT_FOUND rather than null, so callers can use the result
        // directly.
        return docFile ?? throw exception.Api(ErrorCodes.FILE_NOT_FOUND);
    }

    public async Task<DocumentFile> SelectByIdAndTypeAsync(Guid id, DocumentFileTypes type)
    {
        // The enum is stored as a code string in TypeCode, so it is converted before the query; a
        // file with this id but another type also gives FILE_NOT_FOUND.
        string typeCode = type.GetCode();
        DocumentFile? docFile = await dbContext.DocumentFiles
            .FirstOrDefaultAsync(df => df.Id == id && df.TypeCode == typeCode);

        return docFile ?? throw exception.Api(ErrorCodes.FILE_NOT_FOUND);
    }

    public async Task<DocumentFile> SelectByKeyRequiredAsync(string key, string ipAddress)
    {
        DocumentFile? doc = await SelectByKeyAsync(key, ipAddress);

        // Runs the same lookup as SelectByKeyAsync, including the throttling check, but a missing
        // key becomes DOCUMENT_NOT_FOUND carrying the key as it was given.
        return doc ?? throw exception.Api(ErrorCodes.DOCUMENT_NOT_FOUND, new { key });
    }
    public async Task<DocumentFile?> SelectByKeyAsync(string key, string ipAddress, bool includeDocument = false)
    {
        // The throttling check for the caller's IP runs before the key is parsed or queried, so
        // malformed or unknown keys still go through it.
        throttlingService.ProtectDocumentKeyQuery(ipAddress);
        var keyParsed = CodeGenerator.Parse(key);

        IQueryable<DocumentFile> query = dbContext.DocumentFiles
            .Include(df => df.CreatedBy)
            .AsQueryable();

        // CreatedBy is always loaded; the owning Document is joined only on request.
        if (includeDocument)
        {
            query = query.Include(df => df.Document);
        }

        DocumentFile? doc = await query
            .FirstOrDefaultAsync(df => df.Key == keyParsed);

        return doc;
    }

    /// <summary>
    /// Seleciona todos os arquivos de um determinado documento
    /// </summary>
    public async Task<List<DocumentFile>> SelectByDocumentIdAsync(Guid id)
    {
        List<DocumentFile> docFiles = await dbContext.DocumentFiles
            .Where(df => df.DocumentId == id).ToListAsync();

        return docFiles;
    }
    public async Task<List<DocumentFile>> SelectByDocumentIdAndTypeAsync(Guid id, DocumentFileTypes type)
    {
        string code = type.GetCode();

        List<DocumentFile> docFiles = await dbContext.DocumentFiles
            .Where(df => df.DocumentId == id && df.TypeCode == code).ToListAsync();

        return docFiles;
    }
    public async Task<DocumentFile> SelectByIdDocumentTypeAsync(Guid id, Guid documentId, DocumentFileTypes type)
    {
        string code = type.GetCode();
        // All three conditions must match; a file that exists under another document or with
        // another type is reported as FILE_NOT_FOUND.
        DocumentFile? docFile = await dbContext.DocumentFiles.FirstOrDefaultAsync(df => df.Id == id && df.DocumentId == documentId && df.TypeCode == code);

        return docFile ?? throw exception.Api(ErrorCodes.FILE_NOT_FOUND);
    }
    public Task<List<DocumentFile>> CreateAsync(Document doc, Agent agent, DocumentFileTypes type, List<FileUploadModel> files, Dictionary<string, (Commons.BlobStorage.BlobInfo blobInfo, string key, bool? fullySigned)> filesDictionary)
    {
        // Upload models are wrapped as DTOs and checkIfSigned is passed as true, so PDFs arriving
        // this way are inspected for signatures.
        return CreateAsync(doc, agent, type, files.ConvertAll(f => new DocumentFileDto(f, BlobStorageFolders.Uploads)), filesDictionary, true);
    }

    public async Task<List<DocumentFile>> CreateAsync(Document doc, Agent agent, DocumentFileTypes type, List<DocumentFileDto> docFiles, Dictionary<string, (Commons.BlobStorage.BlobInfo blobInfo, string key, bool? fullySigned)> filesDictionary, bool checkIfSigned = false)
    {

        List<DocumentFile> createdFiles = new List<DocumentFile>();
        
        foreach(var docFile in docFiles)
        {
            var file = docFile.File;

            bool isSigned = false;
            // Only PDFs are opened, and only when inspection is requested; every other file is
            // recorded as unsigned.
            if (checkIfSigned is true && file.ContentType == "application/pdf")
            {
                // The blob is found through this file's dictionary entry; a missing entry makes
                // the indexer throw KeyNotFoundException.
                var blobInfo = filesDictionary[file.Id].blobInfo;
                // Only InvalidPdfException is caught, leaving isSigned false; any other failure
                // propagates and stops the loop before anything is added to the context.
                try
                {
                    using var wpf = await blobStorage.OpenWorkingFileAsync(BlobStorageFolders.Documents, blobInfo.Name);

                    var pdfSig = PadesSignature.Open(wpf.OpenRead());
                    // A PDF counts as signed when the PAdES reader finds at least one signer: one
                    // signature gives true, none gives false.
                    isSigned = pdfSig.Signers.Any();
                }
                catch (Pki.InvalidPdfException)
                {
                    //INFO: the file is not a valid PDF
                }
                
            }

            createdFiles.Add(create(file, isSigned, type, docFile.StartPage, docFile.NumberPages, doc, agent, filesDictionary));
        }

        await dbContext.DocumentFiles.AddRangeAsync(createdFiles);

        return createdFiles;
    }

    private DocumentFile create(FileUploadModel file, bool isSigned, DocumentFileTypes type, int? startPage, int? numberPages, Document doc, Agent agent, Dictionary<string, (Commons.BlobStorage.BlobInfo blobInfo, string key, bool? fullySigned)> filesDictionary, DateTimeOffset? creationDate = null)
    {
        var blobInfo = filesDictionary[file.Id].blobInfo;
        var key = filesDictionary[file.Id].key;

        // Size, checksum and storage id come from the blob info, names and MIME type from the
        // upload model; CreationDate falls back to the current local time with offset when none is
        // passed.
        DocumentFile df = new DocumentFile
        {
            Id = Guid.NewGuid(),
            Key = key,
            IsSigned = isSigned,
            Name = file.DisplayName,
            Filename = file.Name,
            FileSize = blobInfo.Length,
            ChecksumMd5 = blobInfo.Checksum,
            FileStorageId = blobInfo.Name,
            MimeType = file.ContentType,
            CreationDate = creationDate ?? DateTimeOffset.Now,
            CreatedById = agent.Id,
            DocumentId = doc.Id,
            Type = type,
            StartPage = startPage,
            NumberPages = numberPages
        };

        return df;
    }
    /// <summary>
    /// Importa e cria registros de arquivos provenientes de outro envelope
    /// </summary>
    public async Task<List<DocumentFile>> ImportEnvelopeFilesAsync(List<Api.Documents.EnvelopeFileImportModel> files, Document doc, 
        Agent agent, Dictionary<string, (Commons.BlobStorage.BlobInfo blobInfo, string key, bool? fullySigned)> filesDictionary)
    {
        // Imported files keep their own IsSigned flag and CreationDate instead of being inspected,
        // and each one is typed EnvelopePart.
        List<DocumentFile> createdFiles = files
            .ConvertAll(f => create(f, f.IsSigned, DocumentFileTypes.EnvelopePart, f.StartPage, f.NumberPages, doc, agent, filesDictionary, f.CreationDate));

        await dbContext.DocumentFiles.AddRangeAsync(createdFiles);

        return createdFiles;
    }
}
