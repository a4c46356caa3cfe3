using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Melsano.CommonWebApi;
using Melsano.CommonWebApi.Attributes;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Transaction;
using Melsano.TelreTo.Site.Attributes;
using Melsano.TelreTo.Site.Classes;
using NLog;

namespace Melsano.TelreTo.Site.Api {

    /// <summary>
    /// Plain endpoints always filter by the caller's UserId; only the IsAdmin claim routes accept a
    /// user id from the URL.
    /// </summary>
    public class TransactionController : BaseApiController {

        /// <summary>
        /// List the transactions of the current user.
        /// </summary>
        /// <param name="pagination">Information for paginating.</param>
        /// <returns>The current user's transactions.</returns>
        [HttpGet, Route("Api/Transactions"), ResponseType(typeof(PaginatedList<TransactionSummary>))]
        public async Task<IHttpActionResult> List([FromUri]TransactionRequest request, [FromUri]PaginatedRequest pagination) {
            var q = MakeQuery(request, UserId);
            var result = await this.Paginate(pagination, q, t => t.ToSummary());
            return Ok(result);
        }

        /// <summary>
        /// Count the transactions of the current user.
        /// </summary>
        /// <returns>The transactions count.</returns>
        [HttpGet, Route("Api/Transactions/Count"), ResponseType(typeof(int))]
        public async Task<IHttpActionResult> Count([FromUri]TransactionRequest request) {
            var result = await CountTransactions(request, UserId);
            return Ok(result);
        }

        /// <summary>
        /// Get the synopsis of the transactions of the current user.
        /// </summary>
        /// <returns>The synopsis related to the user's transactions.</returns>
        [HttpGet, Route("Api/Transactions/Synopsis"), ResponseType(typeof(List<TransactionSynopsis>))]
        public async Task<IHttpActionResult> Synopsis([FromUri]TransactionRequest request) {
            var result = await GetTransactionsSynopsis(request, UserId);
            return Ok(result);
        }

        /// <summary>
        /// List the transactions of the specified user.
        /// </summary>
        /// <param name="id">User's id.</param>
        /// <param name="pagination">Information for paginating.</param>
        /// <returns>The specified user's transactions.</returns>
        [HttpGet, Route("Api/Users/{id}/Transactions"), ResponseType(typeof(PaginatedList<TransactionSummary>)), ClaimsAuthorization("IsAdmin", "True")]
        public async Task<IHttpActionResult> ListOfUser(string id, [FromUri]TransactionRequest request, [FromUri]PaginatedRequest pagination) {
            var q = MakeQuery(request, id);
            var result = await this.Paginate(pagination, q, t => t.ToSummary());
            return Ok(result);
        }

        /// <summary>
        /// Count the transactions of the specified user.
        /// </summary>
        /// <param name="id">User's id.</param>
        /// <returns>The transactions count.</returns>
        [HttpGet, Route("Api/Users/{id}/Transactions/Count"), ResponseType(typeof(int)), ClaimsAuthorization("IsAdmin", "True")]
        public async Task<IHttpActionResult> CountOfUser(string id, [FromUri]TransactionRequest request) {
            var result = await CountTransactions(request, id);
            return Ok(result);
        }

        /// <summary>
        /// Get the specified transaction.
        /// </summary>
        /// <param name="id">The transaction's unique identifier.</param>
        /// <returns>The specified transaction.</returns>
        [HttpGet, Route("Api/Transactions/{id}"), ResponseType(typeof(TransactionModel))]
        public async Task<IHttpActionResult> Get(String id) {
            // The caller's UserId is passed along with the transaction id, so the lookup is scoped
            // to that user.
            var transaction = await OwinDbContext.GetApiTransaction(id, UserId);
            return Ok(transaction.ToModel());
        }

        /// <summary>
        /// Get the synopsis of the transactions of the specified user.
        /// </summary>
        /// <param name="id">User's id.</param>
        /// <returns>The synopsis related to the specified user's transactions.</returns>
        [HttpGet, Route("Api/Users/{id}/Transactions/Synopsis"), ResponseType(typeof(List<TransactionSynopsis>)), ClaimsAuthorization("IsAdmin", "True")]
        public async Task<IHttpActionResult> SynopsisOrUser(string id, [FromUri]TransactionRequest request) {
            var result = await GetTransactionsSynopsis(request, id);
            return Ok(result);
        }

        /// <summary>
        /// Count uses the same filters as List, so a count matches the total of the paged listing
        /// for the same request.
        /// </summary>
        private async Task<int> CountTransactions(TransactionRequest request, string userId) {
            var q = MakeQuery(request, userId);
            var result = await q.CountAsync();
            return result;
        }

        private async Task<List<TransactionSynopsis>> GetTransactionsSynopsis(TransactionRequest request, string userId) {
            // Transactions are grouped by raw TypeCode and the key is trimmed only after grouping,
            // so codes differing only in padding give separate entries that share a trimmed name.
            var result = await MakeQuery(request, userId)
                .GroupBy(t => t.TypeCode)
                .Select(t => new TransactionSynopsis {
                    TransactionType = t.Key.Trim(),
                    Count = t.Count()
                })
                .ToListAsync();
            return result;
        }

        /// <summary>
        /// A null request, meaning no query parameters bound, returns all of the user's
        /// transactions without any filter.
        /// </summary>
        private IQueryable<ApiTransaction> MakeQuery(TransactionRequest request, string userId) {
            var q = OwinDbContext.GetApiTransactions(userId);
            if (request == null) {
                return q;
            }
            // This filter is applied only when an InvoiceId is given, so a missing InvoiceId leaves
            // the invoice unfiltered.
            if (request.InvoiceId != null) {
                q = q.Where(t => t.InvoiceId == request.InvoiceId);
            }
            // A null or empty Type list leaves the type unfiltered instead of matching nothing.
            if (request.Type != null && request.Type.Count > 0) {
                // Enum values are turned into a local list of codes so the query compares stored
                // TypeCode values with a list it can translate.
                var typeCodes = request.Type.Select(t => t.GetCode()).ToList();
                q = q.Where(t => typeCodes.Contains(t.TypeCode));
            }
            // Success is nullable: null means both outcomes, true or false narrows to that
            // outcome.
            if (request.Success != null) {
                q = q.Where(t => t.Success == request.Success.Value);
            }
            return q;
        }
    }
}
