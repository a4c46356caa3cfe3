/*
 * Shared base for the per-format template controllers: it reads and updates a template and its
 * public-key variant, typed to one parameters class. Each action loads the entity, checks
 * permission on it (ManageAsset for reads, WriteAsset for writes), and only then converts or
 * updates it. A subclass supplies just the route, the format attribute and TParameters.
 */
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using System.Reflection;
namespace Melsano.Amplia.Site.Controllers;

using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.Templates;
using Melsano.Amplia.Site.Services;

[DocumentedApi]
public abstract partial class TypedTemplatesController<TParameters>(
    BusinessService businessService,
    IAuthorizationService auth,
    ModelConverter modelConverter) : BusinessController(businessService)
    where TParameters : TemplateParameters
{
    /// <summary>
    /// Read by reflection from the attribute on the concrete subclass, so every subclass must carry
    /// CertificateFormatAttribute.
    /// </summary>
    protected CertificateFormats Format => GetType().GetCustomAttribute<CertificateFormatAttribute>()!.Format;

    /// <summary>
    /// Direct cast: it throws InvalidCastException if the stored parameters are not TParameters.
    /// </summary>
    private static TParameters getTypedParameters(Entities.Template template) => (TParameters)template.GetParameters();

    [HttpGet("{id}")]
    public async Task<ITemplateModel<TParameters>> Get(Guid id)
    {
        var template = await businessService.GetTemplateAsync(id);

        // Checking after loading lets the permission check run against the actual entity.
        await auth.RequirePermissionAsync(User, template,
            Permissions.ManageAsset);

        return modelConverter.ToModel(template, getTypedParameters(template));
    }

    [HttpGet("public-key/{id}")]
    public async Task<PKTemplateModel<TParameters>> GetPK(Guid id)
    {
        var template = await businessService.GetPKTemplateAsync(id);

        await auth.RequirePermissionAsync(User, template,
            Permissions.ManageAsset);

        return modelConverter.ToModel(template, getTypedParameters(template));
    }

    [HttpPut("{id}")]
    public async Task<ITemplateModel<TParameters>> Put(Guid id, [FromBody] TemplateData<TParameters> data)
    {
        var template = await businessService.GetTemplateAsync(id);

        await auth.RequirePermissionAsync(User, template,
            Permissions.WriteAsset);

        // The body's parameters are cast to TParameters, and the null-forgiving operator assumes
        // the client sent them.
        var updatedTemplate = await businessService.UpdateTemplateAsync(template, data,
            (TParameters)data.Parameters!);

        return modelConverter.ToModel(updatedTemplate, getTypedParameters(template));
    }

    [HttpPut("public-key/{id}")]
    public async Task<PKTemplateModel<TParameters>> PutPK(Guid id, [FromBody] PKTemplateData<TParameters> data)
    {
        var template = await businessService.GetPKTemplateAsync(id);

        await auth.RequirePermissionAsync(User, template,
            Permissions.WriteAsset);

        var updatedTemplate = await businessService.UpdateTemplateAsync(template, data,
            data.Parameters!);

        return modelConverter.ToModel(updatedTemplate, getTypedParameters(template));
    }
}
