using System.ComponentModel.DataAnnotations;
using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Requisição para iniciar o processo de emissão de certificado
	/// </summary>
	public class PrepareCertificateIssuingRequest : SubjectOperationRequest
	{
	}
}
