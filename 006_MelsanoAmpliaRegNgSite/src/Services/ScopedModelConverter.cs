/*
 * Builds API models from site entities by first gathering the extra data each model needs from
 * repositories and services, then passing it all to ModelConverter for the mapping itself. Order
 * conversion loads the holder's files, the order's document validations and whether agents can
 * issue the order now. It maps with the current request's agent and claims, then hides the
 * confirmation agent if that agent is anonymized. Certificate type and customer account conversion
 * each add only a flag saying whether orders refer to them.
 */
using Melsano.AmpliaRegNg.Api.Authorization;
using Melsano.AmpliaRegNg.Api.CertificateTypes;
using Melsano.AmpliaRegNg.Api.CustomerAccounts;
using Melsano.AmpliaRegNg.Api.Holders;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Api.Users;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services {
	public class ScopedModelConverter {
		private readonly ModelConverter modelConverter;

		private readonly HolderRepository holderRepository;
		private readonly OrderRepository orderRepository;
		private readonly OrderService orderService;
		private readonly CustomerAccountRepository customerAccountRepository;
		private readonly RequestContext requestContext;
		private readonly DocumentValidationRepository documentValidationRepository;
		private readonly EventAnonymizationService eventAnonymizationService;

		public ScopedModelConverter(
			ModelConverter modelConverter,
			HolderRepository holderRepository,
			OrderRepository orderRepository,
			OrderService orderService,
			CustomerAccountRepository customerAccountRepository,
			RequestContext requestContext,
			DocumentValidationRepository documentValidationRepository,
			EventAnonymizationService eventAnonymizationService
		) {
			this.modelConverter = modelConverter;

			this.holderRepository = holderRepository;
			this.orderRepository = orderRepository;
			this.orderService = orderService;
			this.customerAccountRepository = customerAccountRepository;
			this.requestContext = requestContext;
			this.documentValidationRepository = documentValidationRepository;
			this.eventAnonymizationService = eventAnonymizationService;
		}

		public async Task<OrderModel<TOrderParams, THolderParams>> ToModelAsync<TOrderParams, THolderParams>(Order order, ClaimsPrincipal claims)
		where TOrderParams : class
		where THolderParams : class {
			var holderFiles = await holderRepository.SelectFilesByHolderIdAsync(order.HolderId);

			// The out reason is discarded, so only the yes/no result reaches the model.
			var canCurrentlyBeIssuedByAgents = orderService.CheckOrderCanCurrentlyBeIssuedByAgents(order, out _);

			var documentValidations = await documentValidationRepository.ListByOrderAsync(order, false, true);

			var model = modelConverter.ToModel<TOrderParams, THolderParams>(
				order,
				requestContext.Agent,
				claims,
				holderFiles,
				documentValidations,
				canCurrentlyBeIssuedByAgents
			);

			// The null check comes first, so the anonymization lookup is skipped when there is no
			// confirmation agent to hide.
			if (model.ConfirmationAgent != null && await eventAnonymizationService.IsAgentAnonymizedAsync(order.ConfirmationAgentId)) {
				model.ConfirmationAgent = null;
				// Clearing the agent while setting this flag lets consumers tell an anonymized
				// agent apart from an order that simply has none.
				model.IsConfirmationAgentAnonymized = true;
			}

			return model;
		}

		public async Task<CertificateTypeModel> ToModelAsync(CertificateType type) {
			// This runs on every call, so converting many types costs one repository call each.
			bool hasOrder = await orderRepository.AnyOfType(type.Id);

			return modelConverter.ToModel(type, hasOrder);
		}

		public async Task<CustomerAccountModel> ToModelAsync(CustomerAccount account) {
			// As with types, one awaited lookup decides hasOrder before the synchronous mapping.
			bool hasOrder = await customerAccountRepository.HasOrdersAsync(account);

			return modelConverter.ToModel(account, hasOrder);
		}
	}
}
