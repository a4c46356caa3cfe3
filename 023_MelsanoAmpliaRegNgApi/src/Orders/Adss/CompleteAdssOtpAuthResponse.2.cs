namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
	/// <summary>
	/// Resposta da requisição da conclusão das autenticações do método StartAdssOtpAuth
	/// </summary>
	public class CompleteAdssOtpAuthResponse : FailableResponse<AdssOtpConfirmationFailures>
	{
	}
}
