/*
 * Tells the engine which subscription a resource belongs to by switching on its runtime type and
 * returning that resource's subscription specifier, or the root specifier for manual-validation
 * analysts. Types not listed fall through to the engine's base mapper.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Authorization;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;

namespace Melsano.TelreTo.Site.Services;

/// <summary>
/// Service that maps a resource to a {user, subscription} pair.
/// </summary>
public class SubscriptionMapper : EngineSubscriptionMapper<Subscription, Agent, Application, SubscriptionAccess,
	ApplicationKey, AuthorizationData, RootAuthorizationData, EntityTypes, Roles, RootRoles> {
	/// <summary>
	/// Most cases read the resource's own SubscriptionSpecifier; dependent records borrow it from a
	/// parent navigation instead, so that navigation must be loaded.
	/// </summary>
	public override SubscriptionSpecifier? GetSpecifier(object resource) {
		switch (resource) {
			case SignatureSession ss:
				return ss.SubscriptionSpecifier;
			case Document dc:
				return dc.SubscriptionSpecifier;
			case DocumentKey dk:
				return dk.SubscriptionSpecifier;
			case WebhookNotification wn:
				return wn.SubscriptionSpecifier;
			case FileValidationEvent fe:
				return fe.SubscriptionSpecifier;
			case SecurityContext sc:
				return sc.SubscriptionSpecifier;
			case DocumentSignatureState ss:
				return ss.SubscriptionSpecifier;
			case Transaction tx:
				return tx.SubscriptionSpecifier;
			case BioSession w:
				return w.SubscriptionSpecifier;
			case BioSubject ws:
				return ws.SubscriptionSpecifier;
			// Identification documents and face images take the specifier of their Subject rather
			// than one of their own.
			case BioIdentificationDocument wd:
				return wd.Subject.SubscriptionSpecifier;
			case BioSubjectFaceImage wi:
				return wi.Subject.SubscriptionSpecifier;
			case SubCA sca:
				return sca.SubscriptionSpecifier;
			// Two hops: from the attempt to its session, then to that session's bio session.
			case FaceTecAttempt ft:
				return ft.Session.BioSession.SubscriptionSpecifier;
			case FortFaceSession bs:
				return bs.BioSession.SubscriptionSpecifier;
			case Invoice iv:
				return iv.SubscriptionSpecifier;
			case BioSessionDataBlob bd:
				return bd.Session.SubscriptionSpecifier;
			case BioEnrollmentBatch be:
				return be.SubscriptionSpecifier;
			case BioManualValidation mv:
				// Built from the raw SubscriptionId rather than read from a stored specifier.
				return new SubscriptionSpecifier(mv.SubscriptionId);
			// An analyst works the queue of every subscription: checked at the root.
			case BioManualValidationAnalyst:
				return SubscriptionSpecifier.Root;
		}

		return base.GetSpecifier(resource);
	}
}
