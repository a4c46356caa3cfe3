/*
 * Paged customer-account search adding a Name filter and a nullable IsEnabled filter that callers
 * may omit.
 */
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.CustomerAccounts
{
    public class CustomerAccountSearchParams : PaginatedSearchParams
    {
        public string Name { get; set; }
        public bool? IsEnabled { get; set; }
    }
}
