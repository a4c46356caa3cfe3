/*
 * Declares the client surface: token retrieval, three person validation calls and the CNPJ query.
 * Each returns its typed result wrapped in SerproResponse. Both the PfFacialQRCodeV4 and
 * PFFacialQRCodeV4 namespaces are imported, because that call's input and result sit in namespaces
 * spelled with different case.
 */
using System.Threading.Tasks;
using Melsano.SerproClient.Api.PFFacialV4;
using Melsano.SerproClient.Api.PfFacialQRCodeV4;
using Melsano.SerproClient.Api.PFFacialQRCodeV4;
using Melsano.SerproClient.Api.PFBasicaV4;
using Melsano.SerproClient.Api.CnpjEnterpriseV2;

namespace Melsano.SerproClient;

public interface ISerproService
{
    Task<string> GetAuthenticationTokenAsync();
    /// <summary>
    /// Options are optional on the person calls and may be left null.
    /// </summary>
    Task<SerproResponse<PFFacialResult>> ValidatePfFacialV4Async(PFFacialV4Input request, SerproRequestOptions? options = null);
    Task<SerproResponse<PFFacialQRCodeResult>> ValidatePfFacialQRCodeV4Async(PFFacialQRCodeV4Input request, SerproRequestOptions? options = null);
    Task<SerproResponse<PFBasicaResult>> ValidatePfBasicaV4Async(PFBasicaV4Input request, SerproRequestOptions? options = null);
    /// <summary>
    /// Takes the CNPJ as a plain string with no options parameter, unlike the person calls.
    /// </summary>
    Task<SerproResponse<CnpjEnterpriseV2Result>> QueryCnpjEnterpriseV2Async(string cnpj);
    /// <summary>
    /// Synchronous: turns a raw reply text into the result model without a network call.
    /// </summary>
    CnpjEnterpriseV2Result DecodeCnpjEnterpriseV2Result(string rawResponse);
}
