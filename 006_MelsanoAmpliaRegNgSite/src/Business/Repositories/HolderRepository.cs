/*
 * Reads holder file records from the database context with EF Core queries, filtering by holder
 * id, by the number of the holder's order, or by file type code. Each method builds a query and
 * runs it asynchronously; none of them add, change or save records. The list methods return an
 * empty list when nothing matches, SelectPhotoByOrderNumberAsync returns null instead, and
 * SelectFileAsync throws an ApiException with EntityNotFound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Business.Repositories;

public class HolderRepository
{
    private readonly AppDbContext dbContext;
    
    public HolderRepository(AppDbContext dbContext)
    {
        this.dbContext = dbContext;
    }

    public async Task<List<HolderFile>> SelectFilesByHolderIdAsync(Guid holderId)
    {
        var query = dbContext.HolderFiles
            .Where(hf => hf.HolderId == holderId);
        
        return await query.ToListAsync();
    }

    public async Task<List<HolderFile>> SelectDocumentsByOrderNumberAsync(string orderNumber)
    {
        var query = dbContext.HolderFiles
            .Where(hf => hf.Holder.Order.NormalizedNumber == orderNumber.DbNormalizeNumber());
        
        return await query.ToListAsync();
    }

    public async Task<List<HolderFile>> SelectVideoConferenceFilesAsync(Guid holderId)
    {
        var query = dbContext.HolderFiles
            .Where(hf => hf.HolderId == holderId)
            .Where(hf => hf.TypeCode == HolderFileTypes.Photo.GetCode() 
                         || hf.TypeCode == HolderFileTypes.VideoConferenceScript.GetCode()
                         || hf.TypeCode == HolderFileTypes.VideoConferenceFile.GetCode());
        
        return await query.ToListAsync();
    }
    
    public async Task<HolderFile> SelectPhotoByOrderNumberAsync(string orderNumber)
    {
        // The photo code is computed once outside the query and captured as a plain value.
        var photoTypeCode = HolderFileTypes.Photo.GetCode();
        
        var query = dbContext.HolderFiles
            .Where(hf => hf.Holder.Order.NormalizedNumber == orderNumber.DbNormalizeNumber()
                         && hf.TypeCode == photoTypeCode)
            .OrderByDescending(hf => hf.CreationDateUtc);
        
        return await query.FirstOrDefaultAsync();
    }

    public async Task<HolderFile> SelectFileAsync(Guid holderId, Guid holderFileId)
    {
        // Both ids must match, so a file id that belongs to a different holder is reported as not
        // found rather than returned.
        var file = await dbContext.HolderFiles
            .Where(hd => hd.Id == holderFileId && hd.HolderId == holderId)
            .FirstOrDefaultAsync();

        if (file is null) throw new ApiException(ErrorCodes.EntityNotFound,
            $"File '{holderFileId}' for holder '{holderId}' not found");

        return file;
    }

    public async Task<List<HolderFile>> SelectPreValidationDocumentsAsync(Guid holderId)
    {
        var query = dbContext.HolderFiles
            .Where(hf => hf.HolderId == holderId)
            .Where(hf => hf.FromPreValidation);
        
        return await query.ToListAsync();
    }

    /// <summary>
    /// The ToListAsync task is returned directly without awaiting it here.
    /// </summary>
    public Task<List<HolderFile>> SelectFilesByTypeAsync(Guid holderId, HolderFileTypes type)
    {
        var query = dbContext.HolderFiles
            .Where(hf => hf.HolderId == holderId)
            .Where(hf => hf.TypeCode == type.GetCode());
        
        return query.ToListAsync();
    }
}
