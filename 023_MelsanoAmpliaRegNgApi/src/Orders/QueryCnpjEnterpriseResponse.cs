/*
 * CNPJ enterprise query result with failures and a flag for an empty corporate structure.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class QueryCnpjEnterpriseResponse : FailableResponse<QueryCnpjEnterpriseFailures>
    {
        public bool EmptyCorporateStructure { get; set; }
    }
}
