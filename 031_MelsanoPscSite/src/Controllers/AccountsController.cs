/*
 * Exposes read-only account endpoints under api/accounts: a paginated, searchable listing of
 * account summaries and a lookup of one account by id. Both require the ManageUsers permission and
 * hand the call straight to the user repository.
 */
using System;
using System.Threading.Tasks;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Accounts;
using Melsano.Psc.Site.Authorization;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Entities;
using Melsano.Spa.Api;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Psc.Site.Controllers
{
	[Route("api/accounts")]
	[ApiController]
	public class AccountsController : BusinessController
	{
		private readonly UserRepository userRepository;

		public AccountsController(BusinessService businessService, UserRepository userRepository) : base(businessService)
		{
			this.userRepository = userRepository;
		}

		[HttpGet]
		[RequirePermission(Permissions.ManageUsers, true)]
		public async Task<PaginatedSearchResponse<AccountSummary>> ListAccounts([FromQuery] PaginatedSearchParams searchParams)
		{
			return await userRepository.SelectPaginatedAccountsAsync(searchParams);
		}

		[HttpGet("{id}")]
		[RequirePermission(Permissions.ManageUsers, true)]
		public async Task<AccountModel> Get(Guid id)
		{
			// Any handling of an unknown id happens inside the repository's required-lookup
			// method.
			return await userRepository.SelectRequiredAccountByIdAsync(id);
		}
	}
}
