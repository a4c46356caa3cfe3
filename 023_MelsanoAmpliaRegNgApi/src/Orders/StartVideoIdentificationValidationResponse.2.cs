using Melsano.Amplia.Api;
using Melsano.AmpliaRegNg.Api.Users;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    /// <summary>
	/// Resultado do início da validação por videoidentificação
	/// </summary>
    public class StartVideoIdentificationValidationResponse : FailableResponse<StartVideoIdentificationValidationFailure>
    {
        
    }
}
