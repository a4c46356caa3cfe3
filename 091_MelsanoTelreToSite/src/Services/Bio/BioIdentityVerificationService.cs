/*
 * Decides whether a bio session uses external face identity verification, and dispatches that work
 * to the provider-specific service resolved from the service provider. PrepareSessionAsync is
 * called first: it picks the provider for the session's subscription and lets that provider's
 * service prepare the session. ProcessFaceIdentityVerificationAsync later resolves the service
 * from the provider recorded on the session. It checks that the session belongs to the current
 * request's normal subscription, runs the verification, and requires the session to hold a result
 * afterwards. Subscriptions are loaded through a subscription cache.
 */
using System;
using System.Threading.Tasks;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Bio.FaceIdentityVerification;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services.Bio;

public class BioIdentityVerificationService
{
	private IOptions<BioConfig> _bioConfig;

	private IServiceProvider _serviceProvider;

	private RequestContext _requestContext;

	private SubscriptionCache _subscriptionCache;

	public BioIdentityVerificationService(
		IOptions<BioConfig> bioConfig,
		IServiceProvider serviceProvider,
		RequestContext requestContext,
		SubscriptionCache subscriptionCache)
	{
		_bioConfig = bioConfig;
		_serviceProvider = serviceProvider;
		_requestContext = requestContext;
		_subscriptionCache = subscriptionCache;
	}

	private IFaceIdentityVerificationService getService(FaceIdentityVerificationProviders provider)
	{
		return _serviceProvider.GetFaceIdentityVerificationService(provider);
	}

	private IFaceIdentityVerificationService getService(IFaceIdentityVerificationSession session)
	{
		// A session with no recorded provider cannot be routed, so the call throws instead of
		// falling back to a default provider.
		FaceIdentityVerificationProviders? faceIdentityVerificationProvider = session.FaceIdentityVerificationProvider;
		if (!faceIdentityVerificationProvider.HasValue)
		{
			throw new InvalidOperationException();
		}
		return getService(faceIdentityVerificationProvider.Value);
	}

	public bool IsExternalIdentityVerificationEnabledFor(Subscription sub)
	{
		// A value set on the subscription overrides the configured default, including an explicit
		// false.
		return sub.DefaultVerifyFaceIdentityExternally ?? _bioConfig.Value.DefaultVerifyFaceIdentityExternally;
	}

	public async Task PrepareSessionAsync<T>(T session, FaceIdentityVerificationRequestDto request) where T : BioSession, IFaceIdentityVerificationSession
	{
		Subscription sub = await _subscriptionCache.GetAsync(session.SubscriptionId);
		// The request's flag, when present, takes precedence over both the subscription setting
		// and the configuration. When external verification resolves to false, the session is left
		// untouched.
		if (request.VerifyFaceIdentityExternally ?? IsExternalIdentityVerificationEnabledFor(sub))
		{
			FaceIdentityVerificationProviders? faceIdentityVerificationProviders = BioService.ResolveFaceIdentityVerificationProvider(sub, _bioConfig.Value);
			if (!faceIdentityVerificationProviders.HasValue)
			{
				// Requesting external verification without a resolvable provider is reported to
				// the API caller as a configuration error.
				throw new ApiException(ErrorCodesV2.FaceIdentityVerificationProviderNotConfigured, $"You must configure the face identity provider on the current subscription ({sub.Id}) in order to use external face identity verification.");
			}
			getService(faceIdentityVerificationProviders.Value).PrepareSession(session);
		}
	}

	public async Task ProcessFaceIdentityVerificationAsync<T>(T session, LoadedFaceReference faceReference) where T : BioSession, IFaceIdentityVerificationSession
	{
		// The service is resolved before any other check, so a session without a provider fails
		// first.
		IFaceIdentityVerificationService service = getService(session);
		_requestContext.EnsureNormalSubscriptionSpecified();
		// The session must belong to the normal subscription of the current request. Any other
		// subscription throws.
		if (session.SubscriptionId != _requestContext.RequestSubscription.Value.NormalSubscriptionId)
		{
			throw new InvalidOperationException();
		}
		BioService.EnsureImageMimeTypeSupported(faceReference.Image.ContentType);
		await service.ProcessFaceIdentityVerificationAsync(await _subscriptionCache.GetAsync(session.SubscriptionId), session, faceReference.Image);
		// After processing, the provider service must have stored a result on the session. If it
		// has not, the call throws.
		if (!session.FaceIdentityVerificationResult.HasValue)
		{
			throw new InvalidOperationException();
		}
	}
}
