/*
 * Sets HolderHasCnh on orders whose flag is null or false, using stored document validations
 * rather than an external call. An order is marked true at once if any face, liveness or QR-code
 * validation was approved or assisted. Otherwise the first such validation with a data blob has
 * its JSON read from blob storage and deserialized according to its type to obtain CNHExiste. The
 * last processed order id is kept in a state entry; BeforeStartAsync reads it and GetQuery applies
 * it, so a rerun continues after that id in Id order. Order numbers found to have a licence are
 * collected and printed when the run finishes.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.SerproClient.Api.PFBasicaV4;
using Melsano.SerproClient.Api.PFFacialQRCodeV4;
using Melsano.SerproClient.Api.PFFacialV4;
using Melsano.Spa.Engine.Commands;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Commands;

[Command("fix-holder-has-cnh", "Fix holder has cnh")]
public class FixHolderHasCnhCommand : BatchCommand<BrazilOrder>
{
    private Guid? lastId; //Variable to keep track of the last processed entity ID
    private readonly AppDbContext dbContext;
    private readonly BlobStorage blobStorage;
    private readonly StateEntryService stateEntryService;
    private List<string> updated = [];

    public FixHolderHasCnhCommand(AppDbContext dbContext, BlobStorage blobStorage, StateEntryService stateEntryService) : base(dbContext)
    {
        this.dbContext = dbContext;
        this.blobStorage = blobStorage;
        this.stateEntryService = stateEntryService;
        CommonArgs.SaveChangesStrategy = SaveChangesStrategies.DoNothing;
    }

    protected override async Task BeforeStartAsync()
    {
        var last = await stateEntryService.GetAsync(getStateEntryKey());
        // A missing or empty state entry leaves lastId null, so the query starts from the first
        // matching order.
        if(!string.IsNullOrEmpty(last))
        {
            lastId = Guid.Parse(last);
        }
    }

    private string getStateEntryKey()
    {
        return "FixHolderHasCnhCommandLastId";
    }

    protected override IQueryable<BrazilOrder> GetQuery()
    {
        var query = dbContext.BrazilOrders
            .Include(o=>o.DocumentValidations)
            .Where(o =>
                o.HolderHasCnh == null ||
                (o.HolderHasCnh.HasValue && !o.HolderHasCnh.Value)
            );

        if (lastId != null)
        {
            // The comparison is strictly greater, so the order whose id was stored last is not
            // repeated; the OrderBy on Id keeps this cursor moving forward.
            query = query.Where(o => o.Id > lastId);
        }
        
        return query.OrderBy(o => o.Id);
    }

    protected override async Task RunEntryAsync(BrazilOrder order)
    {
        var validations = 
            order.DocumentValidations
                .Where(dv =>
                    dv.Type == DocumentValidationTypes.Face ||
                    dv.Type == DocumentValidationTypes.LivenessFaceAndDocument ||
                    dv.Type == DocumentValidationTypes.QrCode
                ).ToList();
        
        if(validations == null || !validations.Any())
        {
            return;
        }
        
        // An approved or assisted validation counts as proof of a licence without reading any
        // data. These orders return before the state entry is updated.
        if(validations.Any(dv =>
               dv.Status == DocumentValidationStatus.Approved ||
               dv.Status == DocumentValidationStatus.Assisted
           ))
        {
            updated.Add(order.Number);
            order.HolderHasCnh = true;
            return;
        }
        
        // Only the first validation with a blob is read. For example, if a Face validation has no
        // blob and a QrCode one has, the QrCode data decides.
        var validation = validations.FirstOrDefault(dv => dv.DataBlobId != null);
        if(validation == null)
        {
            return;
        }
        
        var data = await blobStorage.GetStringAsync(BlobStorageFolders.DocumentValidationData, validation.DataBlobId!.Value.ToString());
        bool cnhExiste = false;
        switch (validation.Type)
        {
            case DocumentValidationTypes.Face:
                var faceResult = JsonConvert.DeserializeObject<PFFacialResult>(data);
                // The facial and QR-code flags are nullable, so a missing value counts as no
                // licence.
                cnhExiste = faceResult.CNHExiste.GetValueOrDefault();
                break;
            case DocumentValidationTypes.QrCode:
                var qrCodeResult = JsonConvert.DeserializeObject<PFFacialQRCodeResult>(data);
                cnhExiste = qrCodeResult.CNHExiste.GetValueOrDefault();
                break;
            case DocumentValidationTypes.LivenessFaceAndDocument:
                var livenessResult = JsonConvert.DeserializeObject<PFBasicaResult>(data);
                cnhExiste = livenessResult.CNHExiste;
                break;
            default:
                return;
        }

        order.HolderHasCnh = cnhExiste;

        if (cnhExiste)
        {
            updated.Add(order.Number);
        }
        // The cursor advances only for orders that reached this point, whatever their result.
        await stateEntryService.CreateOrUpdateAsync(getStateEntryKey(), order.Id.ToString());
    }

    protected override void LogFinished()
    {
        Console.WriteLine("Updated: "+string.Join(',', updated));
    }
}
