/*
 * Reads and updates the root configuration through RootConfigurationService, and both endpoints
 * require their permission in admin mode.
 */
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.RootConfiguration;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;


namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[Route("api/root-configuration")]
public class RootConfigurationController : BusinessController
{
    private readonly RootConfigurationService rootConfigurationService;
    private readonly ModelConverter mc;

    public RootConfigurationController(BusinessService businessService, RootConfigurationService rootConfigurationService, ModelConverter mc) : base(businessService)
    {
        this.rootConfigurationService = rootConfigurationService;
        this.mc = mc;
    }

    [HttpGet]
    [RequirePermission(Permissions.ConsultarConfiguracoesRaiz, isAdminMode: true)]
    public async Task<RootConfigurationModel> Get()
    {
        var rootConfiguration = await this.rootConfigurationService.GetAsync();
        // The loaded entity is converted with ToModel before returning, so the entity itself is
        // not serialized to the caller.
        return this.mc.ToModel(rootConfiguration);
    }

    [HttpPut]
    [RequirePermission(Permissions.EditarConfiguracoesRaiz, isAdminMode: true)]
    public async Task Update(RootConfigurationRequest request)
    {
        // Update loads the current configuration first and passes that existing entity together
        // with the request, so the service receives the stored state alongside the changes.
        var rootConfiguration = await this.rootConfigurationService.GetAsync();
        await this.rootConfigurationService.UpdateAsync(rootConfiguration, request);
    }
}
