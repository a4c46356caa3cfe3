using Melsano.NFEio.Client.Models.Response;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Site.Entities;
using System.IO;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services.NFSe.NFEio
{
	public interface INFEioService
	{
		/// <summary>
		/// Emissão de NFS-e
		/// </summary>
		/// <param name="invoice"></param>
		/// <param name="billingInformation"></param>
		/// <returns></returns>
		Task<ServiceInvoiceResponse> IssueServiceInvoiceAsync(Invoice invoice, BillingInformationModel billingInformation);

		/// <summary>
		/// Cancelar NFS-e
		/// </summary>
		/// <param name="serviceInvoiceId"></param>
		/// <returns></returns>
		Task CancelServiceInvoiceAsync(string serviceInvoiceId);

		/// <summary>
		/// Retorna a consulta de NFS-e
		/// </summary>
		/// <param name="serviceInvoiceId"></param>
		/// <returns></returns>
		Task<ServiceInvoiceResponse> GetServiceInvoiceAsync(string serviceInvoiceId);

		/// <summary>
		/// Returns the PDF of the service invoice.
		/// </summary>
		Task<Stream> GetServiceInvoicePdfAsync(string serviceInvoiceId);

		/// <summary>
		/// Retorna o XML autorizado de NFS-e
		/// </summary>
		/// <param name="serviceInvoiceId"></param>
		/// <returns></returns>
		Task<Stream> GetServiceInvoiceXmlAsync(string serviceInvoiceId);
	}
}
