/*
 * Serves transactions under api/transactions. List checks the ViewTransactions permission through
 * an attribute and returns a paginated search from the repository. Get loads one transaction with
 * its sessions, then checks the same permission against that specific transaction. Only after that
 * check does it convert the transaction to a details model with the scoped converter.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.ClientAppApi.Transactions;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site
{
    [ApiController]
    [Route("api/transactions")]
    public class TransactionController : ControllerBase
    {
        private TransactionRepository _transactionRepository;
        private ScopedModelConverter _scopedModelConverter;
        private IAuthorizationService _authService;

        public TransactionController(TransactionRepository transactionRepository, ScopedModelConverter scopedModelConverter, IAuthorizationService authService)
        {
            _transactionRepository = transactionRepository;
            _scopedModelConverter = scopedModelConverter;
            _authService = authService;
        }

        [HttpGet]
        [RequirePermission(Permissions.ViewTransactions)]
        public async Task<PaginatedSearchResponse<TransactionSummary>> List([FromQuery] TransactionSearchParams searchParams)
        {
            return await _transactionRepository.SelectPaginatedAsync(searchParams);
        }

        [HttpGet("{id}")]
        public async Task<TransactionDetailsModel> Get(Guid id)
        {
            // The result is nullable, and it is passed on to the permission check as is.
            Transaction? transaction = await _transactionRepository.SelectByIdWithSessionsAsync(id);
            // The check runs before conversion, so the model is built only after it completes.
            await _authService.RequirePermissionAsync(User, transaction, Permissions.ViewTransactions);
            return _scopedModelConverter.ToModel(transaction);
        }
    }
}
