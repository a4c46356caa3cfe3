namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
	/// <summary>
	/// Resposta de requisição para inicio de emissão de certificado
	/// </summary>
	public class StartAdssCertificateIssuingResponse : FailableResponse<AdssAuthenticationFailures>
	{
		/// <summary>
		/// URL do termo de titualiridade
		/// </summary>
		public string AgreementUrl { get; set; }
		/// <summary>
		/// Estado da emissão a ser continuada
		/// </summary>
		public string State { get; set; }
		/// <summary>
		/// Tempo de expiração da emissão, em segundos
		/// </summary>
		public int ExpiresIn { get; set; }
	}
}
