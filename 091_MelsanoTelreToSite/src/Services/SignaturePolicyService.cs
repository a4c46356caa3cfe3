/*
 * Wraps the policy repository lookup so that an unknown policy id surfaces as an ApiException with
 * the SignaturePolicyNotFound code instead of as null.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Services;

public class SignaturePolicyService
{
    private readonly SignaturePolicyRepository signaturePolicyRepository;

    public SignaturePolicyService(SignaturePolicyRepository signaturePolicyRepository)
    {
        this.signaturePolicyRepository = signaturePolicyRepository;
    }

    /// <summary>
    /// Never returns null.
    /// </summary>
    public SignaturePolicy Get(Guid id)
    {
        var policy = signaturePolicyRepository.Get(id);

        if (policy is null)
            throw new ApiException(ErrorCodesV2.SignaturePolicyNotFound, $"Signature policy not found: {id}");

        return policy;
    }
}
