/*
 * Reads and updates the documents attached to an order's holder. The read methods combine holder
 * repository rows with the order's document validations, or with the photo's blob content.
 * UpdateHolderDocumentsAsync runs these steps in order: it validates the target holder type and
 * the resulting document set, copies any reused files' blobs under new ids, records events,
 * removes and adds files, and saves the order. Only then does it define validations and delete the
 * removed blobs. IssuerUpdateOrderHolderFailableAsync wraps the issuer holder update and turns
 * three known error codes into a failure value instead of an exception.
 */
using Melsano.Spa.Engine.Services;
using Order = Melsano.AmpliaRegNg.Site.Entities.Order;
using System.Security.Claims;
using System.Security.Principal;
using System.Text.Json;
using Melsano.Abstractions;
using Melsano.Amplia.Api;
using Melsano.Amplia.Client;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Holders;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.DocumentValidation;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.Audit.Client;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.EmailSender;
using Melsano.Commons.SmsSender;
using Melsano.Pki.Stores;
using Melsano.SerproClient;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.StaticFiles.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using RT.Comb;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Microsoft.AspNetCore.Http;
using Melsano.PdfService;
using Melsano.PdfService.Client;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Api;
using ErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;
using EventTypes = Melsano.AmpliaRegNg.Api.EventTypes;
using Permissions = Melsano.AmpliaRegNg.Api.Permissions;


namespace Melsano.AmpliaRegNg.Site.Business;

public partial class OrderService : IOrderService
{
    /// <summary>
    /// Returns an empty response when IssuerUpdateOrderHolderAsync succeeds. An ApiException with a
    /// mapped code becomes a response with Failure set, and every other exception propagates.
    /// </summary>
    public async Task<IssuerUpdateOrderHolderFailableResponse> IssuerUpdateOrderHolderFailableAsync<TParams>(CertificateFormats format, Order order, UpdateHolderInformationRequest<TParams> request) where TParams: UpdateHolderInformationParameters
    {
        try
        {
            await IssuerUpdateOrderHolderAsync(format, order, request);
            return new IssuerUpdateOrderHolderFailableResponse();

        }
        catch (ApiException e)
        {
            // Only three error codes are mapped. The default arm yields null, which sends control
            // to the rethrow below.
            var error = e.ErrorCode switch
            {
                ErrorCodes.HolderFacialPhotoNotFound => IssuerUpdateOrderHolderFailures.FacePhotoNotFound,
                ErrorCodes.IssuerHolderFacialPhotoNotAllowed => IssuerUpdateOrderHolderFailures.IssuerHolderFacialPhotoNotAllowed,
                ErrorCodes.HolderFacialPhotoNotValidated  => IssuerUpdateOrderHolderFailures.IssuerNotAllowedToChangeHolderStatus,
                _ => default(IssuerUpdateOrderHolderFailures?)
            };
            // A bare throw rethrows the original exception and keeps its stack trace.
            if (error is null)
                throw;
            return new IssuerUpdateOrderHolderFailableResponse { Failure = error };
        }
    }

    #region DocumentsBySubscriber

    /// <summary>
    /// Gets all the holder documents for the specified order number
    /// </summary>
    /// <param name="order"></param>
    /// <returns></returns>
    public async Task<List<HolderFileModel>> GetHolderDocumentsByOrderAsync(Order order)
    {
        var holderDocs = await holderRepository.SelectDocumentsByOrderNumberAsync(order.Number);
        // Validations are loaded once for the whole order, and the same list is handed to every
        // file conversion.
        var documentValidations = await documentValidationRepository.ListByOrderAsync(order);
        return holderDocs.ConvertAll(hf => mc.ToModel(hf, documentValidations));
    }

    /// <summary>
    /// Gets the holder photo for the specified order number
    /// </summary>
    /// <param name="number">Number of the order</param>
    /// <returns></returns>
    public async Task<HolderFileModel?> GetHolderPhotoByOrderNumberAsync(string number)
    {
        var holderPhoto = await holderRepository.SelectPhotoByOrderNumberAsync(number);
        // No validation list is loaded here, so null is passed in its place.
        return holderPhoto is not null ? mc.ToModel(holderPhoto, null) : null;
    }

    /// <summary>
    /// Gets the holder photo for the specified order number. This carries the file content and MimeType.
    /// </summary>
    /// <param name="number">Number of the order</param>
    /// <returns></returns>
    public async Task<(byte[] content, string mimeType)?> GetHolderPhotoContentAsync(string number)
    {
        var holderPhoto = await holderRepository.SelectPhotoByOrderNumberAsync(number);
        if (holderPhoto == null)
        {
            return null;
        }
        // The blob is keyed by the photo row's Id in the HolderFiles folder. Its whole content is
        // buffered in memory, and both streams are disposed when the method returns.
        using var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.HolderFiles, holderPhoto.Id);
        using var buffer = new MemoryStream();
        await stream.CopyToAsync(buffer);
        return (buffer.ToArray(), holderPhoto.MimeType);
    }

    #endregion DocumentsBySubscriber

    /// <summary>
    /// Update the holder documents.
    /// Add and/or delete documents.
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="request">Request</param>
    /// <param name="claimsPrincipal">Caller user</param>
    /// <param name="isIssuerAction">True if the caller is not authenticated</param>
    /// <param name="skipValidationReset">Parameter not allowing a validation reset</param>
    /// <returns></returns>
    /// <exception cref="ApiException"></exception>
    public async Task UpdateHolderDocumentsAsync(Order order, UpdateHolderDocumentsRequest request, ClaimsPrincipal claimsPrincipal, bool isIssuerAction = false, bool skipValidationReset = false)
    {
        // Editability is checked before any query, so an order that cannot be edited fails without
        // touching the database.
        EnsureOrderDataIsEditable(order);
        // The holder type comes from the request, not from the order, so every check below is
        // against the target type.
        HolderType holderType = (await holderTypeService.GetFullAsync(request.HolderTypeId)).EnsureEnabled();
        ensureHolderTypeIsAllowed(order.Type, holderType);

        var allHolderDocs = await holderRepository.SelectDocumentsByOrderNumberAsync(order.Number);
        // Order-level file types are excluded, so only holder documents take part in the checks,
        // removal and CNH detection below.
        List<HolderFile> existingHolderDocs = allHolderDocs.Where(hd => !Constants.OrderFileTypes.Contains(hd.Type)).ToList();
        // If HolderType is changed, verify if all existing holder documents are valid for the new holder Type
        if (order.HolderTypeId != request.HolderTypeId && 
            existingHolderDocs.Any(d => !holderType.RequiredDocumentTypes.Contains(d.Type) && !holderType.OptionalDocumentTypes.Contains(d.Type) && !request.DeletedDocuments.Contains(d.Id)))
        {
            // This is skipped when the type is unchanged. Documents listed in DeletedDocuments are
            // ignored, so a caller can switch types by deleting the documents that don't fit.
            throw new ApiException(ErrorCodes.OrderHolderDocsCannotBeUsedWithHolderType, $"Order {order.Id} contains documents that holder type {holderType.Id} does not allow");
        }
        if (isIssuerAction && request.HolderFilesToReuse is not null && request.HolderFilesToReuse.Count > 0)
        {
            // This is rejected before any database query for the files.
            throw new ApiException(ErrorCodes.HolderFilesCannotBeReused, "A unauthenticated issuer cannot reuse holder files");
        }

        List<HolderFile> documentsToReuse = [];
        if (request.HolderFilesToReuse is not null && request.HolderFilesToReuse.Count > 0)
        {
            // Holder and Order are loaded eagerly because the checks below read the source order's
            // holder type and use it for the permission check. Ids that match no row are simply
            // absent from the result.
            documentsToReuse = await dbContext.HolderFiles
                .Include(hf => hf.Holder)
                    .ThenInclude(h => h.Order)
                .Where(hf => request.HolderFilesToReuse.Contains(hf.Id))
                .ToListAsync();
        }
        if (documentsToReuse.Any(hf => hf.TypeCode == HolderFileTypes.Constitution.GetCode()))
        {
            throw new ApiException(ErrorCodes.EntityConstitutionAlreadyDefined, $"Entity Constitution file cannot be reused");
        }

        // Only the newly added documents are validated here. Reused files are validated after
        // their own checks.
        validateBaseHolderFile(request.AddedDocuments.Select(hf => (hf.Type, hf.Subtype, hf.DocumentPart)), holderType);
        // The sequence is deferred and re-evaluated each time it is read. Example: with existing
        // documents A and B, deleting A and adding C gives (B, C), plus any reused files appended
        // below.
        var resultingHolderDocTypes = existingHolderDocs.Where(d => !request.DeletedDocuments.Contains(d.Id))
            .Select(d => (d.Type, d.Subtype, d.DocumentPart))
            .Concat(request.AddedDocuments.Select(ad => (ad.Type, ad.Subtype, ad.DocumentPart)));

        if (documentsToReuse.Any())
        {
            resultingHolderDocTypes = resultingHolderDocTypes
                .Concat(documentsToReuse.Select(r => (r.Type, r.Subtype, r.DocumentPart)).ToList());
        }

        // Required types are matched by Type alone. Subtype requirements are left to the flavour
        // service on the next line.
        if (holderType.RequiredDocumentTypes.Any(t => !resultingHolderDocTypes.Select(r => r.Type).Contains(t)))
        {
            throw new ApiException(ErrorCodes.DossierHolderDocsNotInformed, $"Order {order.Id} does not contain all documents required by holder type {holderType.Id}");
        }

        flavourService.ValidateRequiredHolderFileSubtypes(resultingHolderDocTypes, holderType);
        if(request.HolderFilesToReuse is not null && request.HolderFilesToReuse.Any())
        {
            // A mismatch means some requested ids were not found. Repeating an id also trips it:
            // [x, x] loads one row, and 1 != 2.
            if (documentsToReuse.Count != request.HolderFilesToReuse.Count)
            {
                throw new ApiException(ErrorCodes.ReuseHolderFilessHolderMismatch, $"HolderFilesToReuse contains invalid holder files");
            }
            // All reused files must come from a single source holder.
            if (documentsToReuse.Select(r => r.HolderId).Distinct().Count() > 1)
            {
                throw new ApiException(ErrorCodes.ReuseHolderFilessHolderMismatch, $"HolderFilesToReuse cannot contains more than one holder");
            }
            if (documentsToReuse.Any(r => Constants.OrderFileTypes.Contains(r.Type)))
            {
                throw new ApiException(ErrorCodes.ReuseHolderFilessHolderMismatch, $"HolderFilesToReuse cannot contain files of types " + string.Join(",", Constants.OrderFileTypes));
            }
            // The source order's holder type must equal the requested one, not merely be
            // compatible with it.
            if (documentsToReuse.Any(d => d.Holder.Order.HolderTypeId != request.HolderTypeId))
            {
                throw new ApiException(ErrorCodes.ReuseHolderFilessHolderMismatch, "HolderFilesToReuse cannot contains a holder type different from the informed by HolderTypeId");
            }
            validateBaseHolderFile(documentsToReuse.Select(d => (d.Type, d.Subtype, d.DocumentPart)), holderType);

            // All files share one holder at this point, so the caller's permission to select is
            // checked once, against the order of the first file's holder.
            await authorizationService.RequirePermissionAsync(claimsPrincipal, documentsToReuse.First().Holder.Order, Permissions.OrderSelect);
            foreach (HolderFile doc in documentsToReuse)
            {
                // Each reused file gets a new COMB id and its own copy of the blob. The new row
                // therefore does not depend on the source file's blob.
                var newId = combProvider.Create();
                await blobStorage.CopyAsync(BlobStorageFolders.HolderFiles, doc.Id, BlobStorageFolders.HolderFiles, newId);
                HolderFile newAddedFile = new HolderFile()
                {
                    Id = newId,
                    HolderId = order.HolderId,
                    FileName = doc.FileName,
                    MimeType = doc.MimeType,
                    Type = doc.Type,
                    CreationDate = timeProvider.Now,
                    Subtype = doc.Subtype,
                    DocumentPart = doc.DocumentPart
                };
                // The row is only tracked here. It is written when the order is saved further
                // down.
                dbContext.HolderFiles.Add(newAddedFile);
            }

            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.ReusedHolderDocuments, order,
                $"Reused documents from Holder {documentsToReuse.First().HolderId}");
        }

        // The holder type is assigned only after every validation above has passed.
        order.HolderType = holderType;

        /* Reset validation step:
         * 
         * a) there was at least one change on the image of any document OR a new file was added OR the face photo;
         * b) there is at least one new document in HolderType.RequiredDocumentTypes that didn't exist previously and is not on request.DeletedDocuments
         * c) Holder documents are modified after dossier signed
        */
        bool resetValidationStep = false;
        // Issuer actions log an event only. They never reset validation, complete the
        // HolderValidated step, or flag changes after dossier signature.
        if (isIssuerAction)
        {
            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.HolderInfoUpdatedIssuer, order);
        }
        else
        {
            // This is computed against existingHolderDocs before any file is removed or added.
            // skipValidationReset forces it to false.
            resetValidationStep = !skipValidationReset && shouldResetValidationStep(order, request, existingHolderDocs);
            order.SetCompletedValidationStep(OrderValidationSteps.HolderValidated);

            // Details are written only when the type id changes. For example, a null old id and
            // new id 5 give "HolderTypeId updated (null) ⇒ 5".
            string eventDetails = (order.HolderTypeId != request.HolderTypeId)
                                    ? $"HolderTypeId updated {order.HolderTypeId?.ToString() ?? "(null)"} ⇒ {request.HolderTypeId}"
                                    : null;

            order.HasChangesAfterDossierSignature = true;
            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.HolderInfoUpdated, order, eventDetails);
        }        

        // Existing files are removed and new ones added after the events are queued, so all of it
        // is persisted by the single save below.
        holderService.RemoveHolderFiles(existingHolderDocs, request.DeletedDocuments);
        await holderService.AddHolderFilesAsync(order.Holder, request.AddedDocuments);

        if (order is BrazilOrder brOrder)
        {
            // CnhUploaded is true when any kept existing, reused or added file has the Cnh
            // subtype. If DeletedDocuments is null, the != true test counts every existing file as
            // kept.
            var orderUploaded = existingHolderDocs.Any(f => f.Subtype == HolderFileSubtypes.Cnh && request.DeletedDocuments?.Contains(f.Id) != true);
            var documentReused = documentsToReuse.Any(f => f.Subtype == HolderFileSubtypes.Cnh);
            var holderUploaded = request.AddedDocuments.Any(hf => hf.Subtype == HolderFileSubtypes.Cnh);
            brOrder.CnhUploaded = orderUploaded || documentReused || holderUploaded;
        }
        // The order is saved before validations are defined, so the definition runs on the
        // persisted order and files.
        await UpdateAndSaveOrderAsync(order);
        
        if (resetValidationStep)
            await documentValidationService.DefineAndSaveOrderValidationsAsync(order);

        // Blobs are deleted last, after the save. Only ids that belonged to existing holder
        // documents are deleted, so unknown ids and order-level file ids in DeletedDocuments leave
        // storage untouched.
        foreach (var deleted in request.DeletedDocuments.Where(id => existingHolderDocs.Any(d => d.Id == id)))
            await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.HolderFiles, deleted);
    }
}
