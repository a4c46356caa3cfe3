/*
 * Resolves which subscription owns a given resource. Most entities carry their own specifier, and
 * Attachment takes the SubscriptionId of its parent Document. Setting, SignatureImage and
 * BillingPlan map to the root specifier, and any other type falls back to the engine base mapper.
 */
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;

namespace Melsano.Signer.Site.Services
{
	public class SubscriptionMapper : EngineSubscriptionMapper<
		Subscription, Agent, Entities.Application, SubscriptionAccess, ApplicationKey,
		Api.Authorization.AuthorizationData, Api.Authorization.RootAuthorizationData,
		Api.EntityTypes, Api.Roles, Api.RootRoles>
	{
		/// <summary>
		/// The arms are type patterns tried from top to bottom, so the first matching arm decides
		/// the result.
		/// </summary>
		public override SubscriptionSpecifier? GetSpecifier(object resource) => resource switch
		{
			Document document => document.SubscriptionSpecifier,
			Folder folder => folder.SubscriptionSpecifier,
			Invoice invoice => invoice.SubscriptionSpecifier,
			Setting => SubscriptionSpecifier.Root,
			Attachment attachment => new SubscriptionSpecifier(attachment.Document.SubscriptionId),
			DocumentFlow flow => flow.SubscriptionSpecifier,
			Template template => template.SubscriptionSpecifier,
			SignatureImage or BillingPlan => SubscriptionSpecifier.Root,
			SubscriptionContact contact => contact.SubscriptionSpecifier,
			_ => base.GetSpecifier(resource)
		};
	}
}
