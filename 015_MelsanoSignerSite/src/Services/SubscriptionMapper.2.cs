/*
 * Tells the subscription engine which subscription owns a resource. Documents, folders, invoices,
 * flows, templates and contacts carry their own specifier; settings, signature images and billing
 * plans belong to the root; any other type goes to the engine's default.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;

namespace Melsano.Signer.Site.Services;

public class SubscriptionMapper : EngineSubscriptionMapper<Subscription, Agent, Application, SubscriptionAccess, ApplicationKey, AuthorizationData, RootAuthorizationData, EntityTypes, Roles, RootRoles>
{
	public override SubscriptionSpecifier? GetSpecifier(object resource)
	{
		return resource switch
		{
			Document d => d.SubscriptionSpecifier,
			Folder f => f.SubscriptionSpecifier,
			Invoice i => i.SubscriptionSpecifier,
			Setting => SubscriptionSpecifier.Root,
			Attachment a => new SubscriptionSpecifier(a.Document.SubscriptionId),
			DocumentFlow w => w.SubscriptionSpecifier,
			Template t => t.SubscriptionSpecifier,
			SignatureImage s => SubscriptionSpecifier.Root,
			SubscriptionContact c => c.SubscriptionSpecifier,
			BillingPlan => SubscriptionSpecifier.Root,
			_ => base.GetSpecifier(resource),
		};
	}
}
