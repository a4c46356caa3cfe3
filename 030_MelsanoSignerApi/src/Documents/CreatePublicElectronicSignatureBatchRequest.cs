/*
 * Public electronic batch request: the inherited ticket plus an optional user identifier.
 */
using System;
namespace Melsano.Signer.Api.Documents
{
    public class CreatePublicElectronicSignatureBatchRequest : BaseCreatePublicSignatureBatchRequest
    {
        public Guid? UserId { get; set; }
    }
}
