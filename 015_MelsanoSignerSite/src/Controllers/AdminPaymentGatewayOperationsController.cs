/*
 * Read-only admin HTTP API for payment gateway operations. It offers a paged list, a summary and
 * the details of a single operation, each passed straight to PaymentGatewayOperationService.
 */
using System;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Spa.Api;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Signer.Site.Controllers
{
    /// <summary>
    /// The permission is set on the class, so it applies to every action, and a new action inherits
    /// it without its own attribute.
    /// </summary>
    [ApiController]
    [Route("api/admin/billing/gateway-operations")]
    [RequirePermission(Permissions.ManagePaymentGatewayOperations)]
    public class AdminPaymentGatewayOperationsController : BusinessController
    {
        private PaymentGatewayOperationService _operationService;

        public AdminPaymentGatewayOperationsController(BusinessService businessService,
            PaymentGatewayOperationService operationService) : base(businessService)
        {
            _operationService = operationService;
        }

        /// <summary>
        /// Filter and paging values come from the query string and are forwarded unchanged.
        /// </summary>
        [HttpGet()]
        public async Task<PaginatedSearchResponse<PaymentGatewayOperationModel>> ListAsync([FromQuery] PaymentGatewayOperationListParameters parameters)
        {
            var model = await _operationService.ListAsync(parameters);

            return model;
        }

        [HttpGet("summary")]
        public async Task<PaymentGatewayOperationSummaryModel> GetSummaryAsync()
        {
            var model = await _operationService.GetSummaryAsync();

            return model;
        }

        /// <summary>
        /// The :guid constraint keeps this route from matching "summary" or other segments that are
        /// not GUIDs.
        /// </summary>
        [HttpGet("{id:guid}")]
        public async Task<PaymentGatewayOperationDetailsModel> GetAsync(Guid id)
        {
            var model = await _operationService.GetDetailsAsync(id);

            return model;
        }
    }
}
