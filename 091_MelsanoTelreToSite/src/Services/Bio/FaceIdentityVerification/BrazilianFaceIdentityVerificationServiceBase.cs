using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Entities;
using System;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.Bio.FaceIdentityVerification;

/// <summary>
/// Abstract class that contains functionality common to services used in Brazilian identity verification.
/// </summary>
public abstract class BrazilianFaceIdentityVerificationServiceBase : IFaceIdentityVerificationService
{
    public abstract FaceIdentityVerificationProviders Provider { get; }

    /// <summary>
    /// Implementations set FaceIdentityVerificationResult on the session. Some failures are mapped
    /// to BadImage or MissingImage instead of being thrown.
    /// </summary>
    public abstract Task ProcessFaceIdentityVerificationAsync<T>(Subscription sub, T session, BlobModel faceImage) where T : BioSession, IFaceIdentityVerificationSession;

    /// <summary>
    /// Ensures that the provider is properly enabled.
    /// </summary>
    public abstract void EnsureProviderEnabled();

    /// <summary>
    /// Prepares session to be processed by identity verification services.
    /// </summary>
    /// <param name="session">The bio session that will be processed.</param>
    public void PrepareSession<T>(T session) where T : BioSession, IFaceIdentityVerificationSession
    {
        // Any configuration failure is wrapped as ResourceUnavailable, so callers get an API error
        // instead of a raw exception.
        try
        {
            EnsureProviderEnabled();
        }
        catch (Exception e)
        {
            throw new ApiException(ErrorCodesV2.ResourceUnavailable, $"{Provider} face identity verification is not enabled.", e);
        }

        // The CPF must be exactly 11 unpunctuated digits. Sessions failing this are rejected here
        // before the provider is assigned.
        if (!session.SubjectIdentifier.IsValidCpfExact())
        {
            throw new ApiException(ErrorCodesV2.BioFaceIdenitityVerificationCpfNotFoundOrInvalid, $"To enable identity verification using {Provider}, subject identifier must be a valid CPF, 11 digit string without punctuation.");
        }

        // The provider is set only after both checks pass.
        session.FaceIdentityVerificationProvider = Provider;
    }
}
