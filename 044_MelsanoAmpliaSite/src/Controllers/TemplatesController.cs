/*
 * Manages certificate templates and their public-key variant: listing, reading, creating, updating
 * and deleting, plus a deletability check and a name availability check. Actions on one template
 * load it first and then check the permission against that instance; list and create are gated by
 * attribute instead. Updates decode the submitted parameters before saving and report decode
 * failures as INVALID_PARAMETERS.
 */
using Melsano.Spa.Engine.Authorization;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.Templates;
using Melsano.Amplia.Site.Authorization;
using Melsano.Amplia.Site.Business;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Classes;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

[DocumentedApi]
[Route("api/templates")]
public class TemplatesController : BusinessController
{
    readonly BusinessService businessService;
    readonly IAuthorizationService auth;
    readonly ModelConverter modelConverter;

    public TemplatesController(
        BusinessService businessService,
        IAuthorizationService auth,
        ModelConverter modelConverter
    ) : base(businessService)
    {
        this.businessService = businessService;
        this.auth = auth;
        this.modelConverter = modelConverter;
    }

    [RequirePermission(Api.Permissions.LIST_TEMPLATES, false)]
    [HttpGet]
    public async Task<List<TemplateSummary>> List()
    {
        return await businessService.GetTemplatesAsync();
    }

    [HttpGet("{id}")]
    public async Task<ITemplateModel> Get(Guid id)
    {
        var template = await businessService.GetTemplateAsync(id);
        // Reading requires LIST_TEMPLATES on this specific template; the fetch comes first because
        // the check needs the instance.
        await auth.RequirePermissionAsync(User, template, Api.Permissions.LIST_TEMPLATES);
        return modelConverter.ToModel(template);
    }

    [HttpGet("public-key/{id}")]
    public async Task<PKTemplateModel> GetPK(Guid id)
    {
        var template = await businessService.GetPKTemplateAsync(id);
        await auth.RequirePermissionAsync(User, template, Api.Permissions.LIST_TEMPLATES);
        return modelConverter.ToModel(template);
    }

    [HttpGet("{id}/can-delete")]
    public async Task<bool> GetCanDelete(Guid id)
    {
        Template template = await businessService.GetTemplateAsync(id);
        await auth.RequirePermissionAsync(User, template, Api.Permissions.LIST_TEMPLATES);
        // Deletability is asked of the business service only after the same LIST_TEMPLATES check
        // on the template.
        return await businessService.GetCanDeleteTemplateAsync(template);
    }

    [HttpPost]
    [RequirePermission(Api.Permissions.CREATE_TEMPLATE, false)]
    public async Task<ITemplateModel> Create([FromBody] CreateTemplateRequest request)
    {
        var template = await businessService.CreateTemplateAsync(request);
        return modelConverter.ToModel(template);
    }

    /// <summary>
    /// Shares the POST verb with the generic create but is routed to public-key, so the two
    /// overloads don't clash.
    /// </summary>
    [HttpPost("public-key")]
    [RequirePermission(Api.Permissions.CREATE_TEMPLATE, false)]
    public async Task<PKTemplateModel> Create([FromBody] CreatePKTemplateRequest request)
    {
        // Builds a generic create request with Kind fixed to PK, copying only Name and Format from
        // the public-key request.
        var template = await businessService.CreateTemplateAsync(new CreateTemplateRequest
        {
            Kind = Api.CertificateKinds.PK,
            Name = request.Name,
            Format = request.Format,
        });
        // The cast assumes a PK-kind create yields a PKTemplate; any other result type throws
        // InvalidCastException.
        return modelConverter.ToModel((PKTemplate)template);
    }

    [HttpPut("{id}")]
    public async Task<ITemplateModel> Put(Guid id, [FromBody] TemplateData data)
    {
        var template = await businessService.GetTemplateAsync(id);
        // Updating needs UPDATE_TEMPLATE on the loaded template, checked before the parameters are
        // decoded.
        await auth.RequirePermissionAsync(User, template, Api.Permissions.UPDATE_TEMPLATE);
        TemplateParameters parameters;
        try
        {
            // Any decode exception becomes an ApiException that carries INVALID_PARAMETERS, the
            // original message, and the original exception as its inner exception.
            parameters = TemplateParameters.Decode(data.Parameters);
        } catch (Exception ex)
        {
            throw new ApiException(Api.ErrorCodes.INVALID_PARAMETERS, $"Bad template parameters: {ex.Message}", innerException: ex);
        }
        // The template, the raw data and the decoded parameters all go to the business service,
        // which returns the updated template.
        var updatedTemplate = await businessService.UpdateTemplateAsync(template, data, parameters);
        return modelConverter.ToModel(updatedTemplate);
    }

    [HttpPut("public-key/{id}")]
    public async Task<PKTemplateModel> PutPK(Guid id, [FromBody] PKTemplateData data)
    {
        var template = await businessService.GetPKTemplateAsync(id);
        await auth.RequirePermissionAsync(User, template, Api.Permissions.UPDATE_TEMPLATE);
        TemplateParameters parameters;
        try
        {
            parameters = TemplateParameters.Decode(data.Parameters);
        }
        catch (Exception ex)
        {
            throw new ApiException(Api.ErrorCodes.INVALID_PARAMETERS, $"Bad template parameters: {ex.Message}", innerException: ex);
        }
        var updatedTemplate = await businessService.UpdateTemplateAsync(template, data, parameters);
        return modelConverter.ToModel(updatedTemplate);
    }

    [HttpDelete("{id}")]
    public async Task Delete(Guid id)
    {
        var template = await businessService.GetTemplateAsync(id);
        // Deletion requires REMOVE_TEMPLATE on the loaded template.
        await auth.RequirePermissionAsync(User, template, Api.Permissions.REMOVE_TEMPLATE);
        await businessService.DeleteTemplateAsync(template);
    }

    [HttpGet("name-availability")]
    public async Task<bool> CheckNameAvailability(string name)
    {
        // No template is loaded here, so no per-template permission check runs; the answer comes
        // from the business service alone.
        return await BusinessService.IsTemplateNameAvailableAsync(name);
    }

    /// <summary>
    /// This is another endpoint for updating the public key template. It is necessary for A1 app backwards compatibility.
    /// </summary>
    [Obsolete]
    [HttpPut("/api/public-key/{id}")]
    public Task<PKTemplateModel> PutPKLegacy(Guid id, [FromBody] PKTemplateData data)
    {
        // Delegates to PutPK, so loading, the UPDATE_TEMPLATE check and parameter decoding work
        // the same on this route.
        return PutPK(id, data);
    }
}
