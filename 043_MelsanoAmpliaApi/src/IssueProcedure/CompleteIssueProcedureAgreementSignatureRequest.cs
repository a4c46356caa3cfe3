/*
 * Request body with one signature byte array, which no attribute marks as required.
 */
namespace Melsano.Amplia.Api.IssueProcedure
{
    public class CompleteIssueProcedureAgreementSignatureRequest
    {
        public byte[] Signature { get; set; }
    }
}
