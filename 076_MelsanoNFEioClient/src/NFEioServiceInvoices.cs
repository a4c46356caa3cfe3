/*
 * Company-scoped invoice operations, each mapping to one HTTP call under EndpointUrl.
 */
using System.Threading.Tasks;
using Melsano.NFEio.Client.Models.Request;
using Melsano.NFEio.Client.Models.Response;

namespace Melsano.NFEio.Client
{
    public class NFEioServiceInvoices : BaseClient
    {
        internal NFEioServiceInvoices(NFEioHttpRestClient restClient, string companyId)
            : base(restClient)
        {
            // Example: company "c1" and invoice "i9" give "/v1/companies/c1/serviceinvoices/i9",
            // and GetPdfAsync adds "/pdf"; both ids are inserted as given.
            EndpointUrl = $"/v1/companies/{companyId}/serviceinvoices";
        }

        public async Task<ServiceInvoiceResponse> CreateAsync(ServiceInvoiceRequest requestModel)
        {
            return await PostAndGetResponseAsync<ServiceInvoiceResponse>(EndpointUrl, requestModel);
        }

        public async Task<ServiceInvoiceResponse> GetAsync(string id)
        {
            return await GetAsync<ServiceInvoiceResponse>($"{EndpointUrl}/{id}");
        }

        /// <summary>
        /// Cancelling is an HTTP DELETE on the invoice path; no body is read back.
        /// </summary>
        public async Task CancelAsync(string id)
        {
            await DeleteAsync($"{EndpointUrl}/{id}");
        }
        /// <summary>
        /// Returns the raw response stream, not a parsed object.
        /// </summary>
        public async Task<System.IO.Stream> GetPdfAsync(string id)
        {
            return await GetStreamAsync($"{EndpointUrl}/{id}/pdf");
        }

        public async Task<System.IO.Stream> GetXmlAsync(string id)
        {
            return await GetStreamAsync($"{EndpointUrl}/{id}/xml");
        }
    }
}
