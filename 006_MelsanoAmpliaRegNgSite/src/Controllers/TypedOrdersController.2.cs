/*
 * Generic base for per-format order endpoints. Each derived controller fixes the five parameter
 * types and tags itself with CertificateFormatAttribute, and every action uses that format to send
 * work to OrderService or to the format's certificate service. Creating an order and updating a
 * holder go through OrderService, reading an order goes through OrderRepository and
 * ScopedModelConverter, and the state list comes from the format service. Each action takes the
 * acting user from business.UserAgent().
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Api.Holders;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.Formats;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RT.Comb;

namespace Melsano.AmpliaRegNg.Site.Controllers
{
    /// <summary>
    /// The type parameters only shape request and response bodies. The constraints tie the create,
    /// holder-update and certificate parameter types to their shared base classes.
    /// </summary>
    public abstract class TypedOrdersController<TOrderParameters, THolderParameters, TOrderCreateParameters, THolderUpdateParameters, TAmpliaCertificateParameters>
        : BusinessController
        where TOrderParameters : class
        where THolderParameters : class
        where TOrderCreateParameters : CreateOrderParameters
        where THolderUpdateParameters : UpdateHolderInformationParameters
        where TAmpliaCertificateParameters : CertificateParameters
    {
        private readonly OrderService orderService;
        private readonly OrderRepository orderRepository;
        private readonly ScopedModelConverter scopedModelConverter;
        private readonly BusinessService business;
        private readonly CertificateFormatServiceProvider certificateFormatServiceProvider;
        private readonly IAuthorizationService authorizationService;

        public TypedOrdersController(
            OrderService orderService,
            OrderRepository orderRepository,
            ScopedModelConverter scopedModelConverter,
            BusinessService business,
            CertificateFormatServiceProvider certificateFormatServiceProvider,
            IAuthorizationService authorizationService)
            : base(business)
        {
            this.orderService = orderService;
            this.orderRepository = orderRepository;
            this.scopedModelConverter = scopedModelConverter;
            this.business = business;
            this.certificateFormatServiceProvider = certificateFormatServiceProvider;
            this.authorizationService = authorizationService;
        }

        /// <summary>
        /// This is read from the runtime type on every access, so the attribute must sit on the
        /// concrete derived controller. Without it, GetCustomAttribute returns null and the
        /// property access fails.
        /// </summary>
        protected CertificateFormats Format => GetType().GetCustomAttribute<CertificateFormatAttribute>().Format;

        [HttpPost]
        public async Task<OrderCreateResponse> Create(OrderCreateRequest<TOrderCreateParameters> request)
        {
            // The ClaimCertificates permission on the request's subscription is checked only when
            // the request asks to start validation, and plain creation skips it.
            if (request.StartValidation)
            {
                await authorizationService.RequirePermissionAsync(User, business.RequestSubscription, Permissions.ClaimCertificates);
            }
            
            var response = await orderService.CreateAsync(Format, request, business.UserAgent());

            return response;
        }

        [HttpGet("{number}")]
        public async Task<OrderModel<TOrderParameters, THolderParameters>> Get(long number)
        {
            var user = business.UserAgent();
            var order = await orderRepository.SelectByNumberAsync(number);
            // The order is looked up by its public number rather than its id, and the conversion
            // gets both the business user agent and the request's principal.
            var model = await scopedModelConverter.ToModelAsync<TOrderParameters, THolderParameters>(order, user, User);

            return model;
        }

        [HttpGet("states")]
        public List<StateModel> GetStates()
        {
            // The values are sorted by Name before returning, so clients get a name-ordered list
            // instead of the dictionary's own order.
            return certificateFormatServiceProvider.GetService(Format)
                .States.Values
                .OrderBy(s => s.Name)
                .ToList();
        }
        
        [HttpPut("{number}/holder")]
        public async Task UpdateOrderHolder(long number, UpdateHolderInformationRequest<THolderUpdateParameters> request)
        {
            var user = business.UserAgent();
            // The fetch and the can-update check run first, using the user id, and the update then
            // works on the order that this call returned.
            var order = await orderService.GetAndValidateCanUpdateOrderAsync(number, user.Id);
            await orderService.UpdateOrderHolderAsync(Format, order, request, user);
        }
    }
}
