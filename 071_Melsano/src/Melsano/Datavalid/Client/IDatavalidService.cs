/*
 * Lists the validation calls the client offers. The v2 and v3 pairs take the cpf apart from the
 * request body, while v5 expects it inside the body. requestTag and traceId are optional and are
 * sent as headers only when they are not blank.
 */
using System.Threading.Tasks;
using Melsano.Datavalid.Api.Validation;
using Melsano.Datavalid.Api.Validation.V5;

namespace Melsano.Datavalid.Client
{
    public interface IDatavalidService
    {
        Task<ValidationResponse> ValidateAsync(string cpf, ValidationRequest request, string requestTag = null, string traceId = null);
        Task<ValidationResponse> ValidateFaceAsync(string cpf, FaceValidationRequest request, string requestTag = null, string traceId = null);
        
        Task<ValidationResponseV3> ValidateV3Async(string cpf, ValidationRequestV3 request, string requestTag = null, string traceId = null);
        Task<ValidationResponseV3> ValidateFaceV3Async(string cpf, FaceValidationRequestV3 request, string requestTag = null, string traceId = null);

        /// <summary>
        /// The V5 body carries the CPF and the consents itself; posts to the v5 route.
        /// </summary>
        Task<ValidationResponseV5> ValidateV5Async(ValidationRequestV5 request, string requestTag = null, string traceId = null);
    }
}
