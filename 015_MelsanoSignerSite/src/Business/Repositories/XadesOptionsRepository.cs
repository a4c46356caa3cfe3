/*
 * Reads and stages the XAdES signing options attached to a flow action, through the app's EF Core
 * context.
 */
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;
public class XadesOptionsRepository
{
    private readonly AppDbContext dbContext;

    public XadesOptionsRepository(AppDbContext dbContext) {
        this.dbContext = dbContext;
    }

    /// <summary>
    /// Returns null when the flow action has no XAdES options; the entity comes back tracked.
    /// </summary>
    public async Task<XadesOptions> SelectByFlowActionIdAsync(Guid flowActionId) {
        var xadesOptions = await dbContext.XadesOptions.FirstOrDefaultAsync(o => o.FlowActionId == flowActionId);

        return xadesOptions;
    }

    /// <summary>
    /// Only adds the entity to the context, so nothing is persisted until the caller saves changes.
    /// The flow action is linked through its navigation property, so its key is filled in on save.
    /// </summary>
    public void Create(FlowAction flowAction, XadesOptionsModel options) {
        var xadesOptions = new XadesOptions
        {
            FlowAction = flowAction,
            SignatureType = options.SignatureType,
            ElementToSignIdentifierType = options.ElementToSignIdentifierType,
            ElementToSignIdentifier = options.ElementToSignIdentifier,
            InsertionOption = options.InsertionOption,
            DisableXPathTransformation = options.DisableXPathTransformation
        };
        dbContext.XadesOptions.Add(xadesOptions);
    }
}
