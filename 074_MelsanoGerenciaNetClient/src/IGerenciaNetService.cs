using Melsano.GerenciaNet.Api.Pix.Request;
using Melsano.GerenciaNet.Api.Pix.Response;

namespace Melsano.GerenciaNet.Client;

/// <summary>
/// GerenciaNet Service API
/// </summary>
public interface IGerenciaNetService
{
	/// <summary>
	/// Create an immediate charge
	/// </summary>
	/// <param name="request">The charge request</param>
	Task<CobrancaResponse> CobrancaImediataAsync(CobrancaImediataRequest request);

	/// <summary>
	/// Get received PIX payments based on the informed filter.
	/// </summary>
	Task<ConsultarPixRecebidosResponse> ConsultarPixRecebidosAsync(ConsultarPixRecebidosRequest request);

	/// <summary>
	/// Create a PIX Payment QR Code that will be presented in a specific location during charge creation
	/// </summary>
	/// <param name="locationId">The LocationId for generating the QR Code for</param>
	Task<LocationQrCodeResponse> GerarQrCodeLocationAsync(int locationId);

	/// <summary>
	/// Get the details of a specific pix payment charge. 
	/// </summary>
	/// <param name="txId">The unique Pix transaction Id for the request.</param>
	Task<CobrancaResponse> ConsultarCobrancaAsync(string txId);

	/// <summary>
	/// Query for a specific Pix payment refund.
	/// </summary>
	/// <param name="e2eid">The unique id of the Pix payment.</param>
	/// <param name="devolucaoId">The id of the Pix payment refund.</param>
	Task<SolicitarDevolucaoResponse> ConsultarDevolucaoAsync(string e2eid, string devolucaoId);

	/// <summary>
	/// By using this endpoint, it is possible to carry out a refund of a Pix payment via the value e2eid.
	/// </summary>
	/// <param name="e2eid">The unique id of the Pix Payment.</param>
	/// <param name="devolucaoId">he unique id of the Pix Payment refund.</param>
	/// <param name="request">Value to be returned and possibly some additional supplementary information.</param>
	Task<SolicitarDevolucaoResponse> SolicitarDevolucaoAsync(string e2eid, string devolucaoId, SolicitarDevolucaoRequest request);
}
