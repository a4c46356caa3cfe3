/*
 * Serves anonymous client discovery: it looks up a PSC application by its OAuth client id and
 * returns the converted discovery model.
 */
using System.Threading.Tasks;
using Melsano.Psc.Api.OAuthClients;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Entities = Melsano.Psc.Site.Entities;

namespace Melsano.Psc.Site.Controllers
{
    [Route("api/clients")]
    [ApiController]
    public class ClientsController : BusinessController
    {
        private readonly ModelConverter mc;
        private readonly PscApplicationRepository pscApplicationRepository;

        public ClientsController(BusinessService businessService, ModelConverter mc,
            PscApplicationRepository pscApplicationRepository)
            : base(businessService)
        {
            this.mc = mc;
            this.pscApplicationRepository = pscApplicationRepository;
        }

        /// <summary>
        /// AllowAnonymous lets callers read this before they have any credentials.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("{clientId}")]
        public async Task<ClientDiscoveryModel> ClientDiscovery(string clientId)
        {
            var app = await pscApplicationRepository.SelectByClientIdAsync(clientId);
            // The repository result is passed straight to the converter, with no lookup check in
            // this action.
            return mc.ToModel(app);
        }
    }
}
