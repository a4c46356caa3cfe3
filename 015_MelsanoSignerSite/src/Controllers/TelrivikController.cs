/*
 * Exposes anonymous HTTP endpoints for TELRIVIK signing sessions. Starting a session resolves the
 * acting agent in one of two ways: from a flow-action ticket when one is supplied, or otherwise
 * from the caller's claims. It then hands the request and that agent id to TelrivikService.
 * Session lookup and the provider callback also go straight to that service, keyed by the session
 * code.
 */
using System;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Telrivik;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.Integrations.Telrivik;
using Melsano.Spa.Engine.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Controllers
{
    /// <summary>
    /// The callback route starts with "/", so it sits at the site root rather than under the
    /// api/telrivik prefix.
    /// </summary>
    [ApiController]
    [TelrivikEnabled]
    [AllowAnonymous]
    [Route("api/telrivik")]
    public class TelrivikController : BusinessController
    {
        private readonly ExceptionBuilder exception;
        private readonly IFlowActionTicketProvider flowActionTicketProvider;
        private readonly FlowActionService flowActionService;
        private readonly TelrivikConfig config;
        private readonly TelrivikService telrivikService;
        public TelrivikController(
            BusinessService businessService,
            ExceptionBuilder exception,
            IFlowActionTicketProvider flowActionTicketProvider,
            FlowActionService flowActionService,
            IOptions<TelrivikConfig> config,
            TelrivikService telrivikService)
            : base(businessService)
        {
            this.exception = exception;
            this.flowActionTicketProvider = flowActionTicketProvider;
            this.flowActionService = flowActionService;
            // Options are read once at construction, so Callback checks the Enabled value captured
            // here.
            this.config = config.Value;
            this.telrivikService = telrivikService;
        }


        /// <summary> Inicia uma nova sessão de assinatura TELRIVIK </summary>
        [HttpPost("sessions")]
        public async Task<TelrivikSessionModel> StartAsync([FromBody] StartTelrivikSessionRequest request)
        {
            // Both branches below must leave agentId set, or throw, before StartSignatureAsync is
            // called.
            var agentId = default(Guid?);
            if (!String.IsNullOrEmpty(request.Ticket))
            {
                // A ticket takes precedence over claims, and its FlowActionId overwrites any
                // FlowActionId the client put in the request body.
                var ticketData = await flowActionTicketProvider.DecodeAsync(request.Ticket, true);
                request.FlowActionId = ticketData.FlowActionId;

                var user = await flowActionService.GetActionUserFromTicketDataAsync(ticketData);
                agentId = user.Id;
            }
            else
            {
                // Without a ticket, the caller must be authenticated with an agent id claim. An
                // anonymous caller gets USUARIO_NAO_ENCONTRADO.
                var claim = HttpContext.User;
                agentId = claim?.GetAgentId();

                if (agentId is null)
                    throw exception.Api(ErrorCodes.USUARIO_NAO_ENCONTRADO);
            }

            var model = await telrivikService.StartSignatureAsync(request, agentId.Value);

            return model;
        }


        /// <summary>
        /// Retorna dados da sessão
        /// </summary>
        [HttpGet("sessions/{code}")]
        public async Task<TelrivikSessionModel> GetAsync([FromRoute] string code)
        {
            var model = await telrivikService.GetSessionAsync(code);

            return model;
        }


        /// <summary> Retorno de processamento do serviço TELRIVIK </summary>
        [HttpGet("/telrivik-callback")]
        public async Task<ContentResult> Callback(string code, bool success)
        {
            // The service-enabled check runs first, so a disabled service reports
            // SERVICO_DESATIVADO even when the code is also empty.
            exception.Assert(config.Enabled, ErrorCodes.SERVICO_DESATIVADO);
            exception.Assert(!String.IsNullOrEmpty(code), ErrorCodes.SOLICITACAO_INVALIDA);

            await telrivikService.ReceiveCallbackAsync(code, success);

            // The provider outcome is passed to the service as received, before this closing
            // content is returned.
            return CloudUtil.CloseWindowContentResult();
        }
    }
}
