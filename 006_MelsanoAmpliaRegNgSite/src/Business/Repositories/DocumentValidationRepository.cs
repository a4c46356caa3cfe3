/*
 * Loads document validation records, each with its back, front and QR-code documents, plus
 * order-related navigations chosen by flags. buildQuery assembles the shared query shape. The
 * select methods and the order listing add their filter on top of it. Lookups by id are tracked by
 * default, while the order listing defaults to detached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;

namespace Melsano.AmpliaRegNg.Site.Business.Repositories;

public class DocumentValidationRepository{

    AppDbContext dbContext;
    public DocumentValidationRepository(AppDbContext appDbContext){
        dbContext = appDbContext;
    }
    
    /// <summary>
    /// Each flag adds one include, and several flags can be combined. The Holder,
    /// ActiveVideoConference and RegistrationAuthority paths go through Order, so EF also loads
    /// Order for them even without the Order flag.
    /// </summary>
    private IQueryable<DocumentValidation> buildQuery(DocumentValidationIncludes includes = DocumentValidationIncludes.None, bool detached = false){

        var query = dbContext.DocumentValidations
                       .Include(d => d.DocumentBack)
                       .Include(d => d.DocumentFront)
                       .Include(d => d.DocumentQRCode)
                       .AsQueryable();

        if(includes.HasFlag(DocumentValidationIncludes.Order)) query = query.Include(dv => dv.Order);
        if(includes.HasFlag(DocumentValidationIncludes.Holder)) query = query.Include(dv => dv.Order.Holder);
        if(includes.HasFlag(DocumentValidationIncludes.ActiveVideoConference)) query = query.Include(dv => dv.Order.ActiveVideoConference);
        if(includes.HasFlag(DocumentValidationIncludes.RegistrationAuthority)) query = query.Include(dv => dv.Order.RegistrationAuthority);

        return query.AsNoTrackingIf(detached);
    }

    /// <summary>
    /// Leaves detached at false, so the result comes from the tracked query. Returns null when no
    /// row has this id.
    /// </summary>
    public Task<DocumentValidation?> SelectByIdAsync(Guid id, DocumentValidationIncludes includes = DocumentValidationIncludes.Order)
        => buildQuery(includes).FirstOrDefaultAsync(dv=> dv.Id == id);

    /// <summary>
    /// Same lookup as SelectByIdAsync, but a missing id raises ApiException with
    /// DocumentValidationNotFound instead of returning null.
    /// </summary>
    public async Task<DocumentValidation> RequiredSelectByIdAsync(Guid id, DocumentValidationIncludes includes = DocumentValidationIncludes.Order){

        var documentValidation = await this.SelectByIdAsync(id, includes);

        return documentValidation ?? throw new ApiException(ErrorCodes.DocumentValidationNotFound, $"Unable to find document validation: {id}");
    }

    /// <summary>
    /// Unlike the id lookups, detached defaults to true here. includeOrder can only add the Order
    /// navigation, never the other flags.
    /// </summary>
    public Task<List<DocumentValidation>> ListByOrderAsync(Order order, bool includeOrder = false, bool detached = true)
        => buildQuery(includeOrder ? DocumentValidationIncludes.Order: DocumentValidationIncludes.None, detached)
            .Where(dv => dv.OrderId == order.Id)
            .ToListAsync();
}
