/*
 * Runs a 2D biometric authentication of a stored subject, but only while bio sessions are enabled.
 * First the subject reference in the request is resolved and the caller is checked for
 * DetailsManagement permission; then the work goes to BioAuthenticationService. Resolving the
 * subject also fixes the request's subscription in the request-scoped RequestContext. The order of
 * lookup and permission check depends on whether the subject is referenced by ID or by identifier.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio;
using Melsano.TelreTo.Api.Bio.Authentications;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;
using Melsano.TelreTo.Site.Filters;
using Microsoft.Extensions.Options;
using Melsano.Spa.Engine.Authorization;

namespace Melsano.TelreTo.Site.Controllers
{
	[RequireBioSessionsEnabled]
	[Route("api/bio/authentications")]
	[ApiController]
	public class BioAuthenticationsController : ControllerBase
	{
		private BioSubjectsService bioSubjectsService;
		private IAuthorizationService authorizationService;
		private RequestContext requestContext;
		private BioAuthenticationService authenticationService;

		public BioAuthenticationsController(
			BioSubjectsService bioSubjectsService,
			IAuthorizationService authorizationService,
			RequestContext requestContext,
			BioAuthenticationService authenticationService)
		{
			this.bioSubjectsService = bioSubjectsService;
			this.authorizationService = authorizationService;
			this.requestContext = requestContext;
			this.authenticationService = authenticationService;
		}

		[HttpPost]
		public async Task<BioAuthenticationResponse> Authenticate(
			BioAuthenticationRequest request)
		{
			// Authorization happens before any biometric work, so an unauthorized caller gets no
			// response from the service.
			var subject = await getSubjectAndAuthorizeAsync(request.Subject, Permissions.DetailsManagement);
			return await authenticationService.AuthenticateSubject2dAsync(subject, request);
		}

		private async Task<BioSubject> getSubjectAndAuthorizeAsync(BioSubjectReference subjectReference, Permissions permission)
		{
			// When an ID is present it wins, and any identifier in the same reference is ignored.
			if (subjectReference.Id.HasValue)
			{
				// Resource specified by ID, we can detect the subscription
				var subject = await bioSubjectsService.GetRequiredBioSubjectAsync(subjectReference.Id.Value);
				// Permission is checked against the loaded subject itself, which is why the
				// subject must be fetched first.
				await authorizationService.RequirePermissionAsync(User, subject, permission);

				// The subject's own subscription replaces whatever the request header named, and
				// this happens only after the permission check passed.
				requestContext.OverrideRequestSubscription(subject.SubscriptionId);

				return subject;
			}
			else
			{
				// Resource specified by identifier, we must use the subscription specified in the header
				requestContext.EnsureNormalSubscriptionSpecified();
				// Here the check runs against the header subscription before any lookup, because
				// the identifier is resolved within that subscription.
				await authorizationService.RequirePermissionAsync(User, requestContext.RequestSubscription, permission);

				var subject = await bioSubjectsService.GetRequiredBioSubjectByIdentifierAsync(subjectReference.Identifier); // requestContext.RequestSubscription.Id is already defined in this situation
				return subject;
			}
		}
	}
}
