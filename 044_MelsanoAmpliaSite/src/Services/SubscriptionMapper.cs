/*
 * Tells the authorization engine which subscription owns a given resource. It tests the resource
 * against each site entity type in turn. The first type that matches returns that entity's
 * subscription specifier, and anything unrecognised goes to the base mapper.
 */
using Melsano.Amplia.Api.Authorization;
using Melsano.Amplia.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;

namespace Melsano.Amplia.Site.Services
{
    public class SubscriptionMapper : EngineSubscriptionMapper<Subscription, Agent, Application, SubscriptionAccess, ApplicationKey, AuthorizationData, RootAuthorizationData, 
        EntityTypes, Roles, RootRoles>
    {
        /// <summary>
        /// Several branches reach the subscription through navigation properties: Certificate and
        /// Crl through CA.Key, ManagedCertificate through Key, OtpClient through Partition. Those
        /// objects must be loaded on the entity, or a NullReferenceException is thrown. The method
        /// returns null only if the base mapper does.
        /// </summary>
        public override SubscriptionSpecifier? GetSpecifier(object resource)
        {
            if(resource is Order order)
            {
                return new SubscriptionSpecifier(order.SubscriptionId);
            }
            else if (resource is Certificate certificate)
            {
                return new SubscriptionSpecifier(certificate.CA.Key.SubscriptionId);
            }
            else if (resource is ManagedCertificate managedCertificate)
            {
                return new SubscriptionSpecifier(managedCertificate.Key.SubscriptionId);
            }
            else if (resource is Crl crl)
            {
                return new SubscriptionSpecifier(crl.CA.Key.SubscriptionId);
            }
            else if (resource is SigningKey signingKey)
            {
                return new SubscriptionSpecifier(signingKey.SubscriptionId);
            }
            else if (resource is KeyStorePartition keyStorePartition)
            {
                return keyStorePartition.SubscriptionSpecifier;
            }
            else if (resource is OtpClient otpClient)
            {
                return otpClient.Partition.SubscriptionSpecifier;
            }
            else if (resource is CA ca)
            {
                return new SubscriptionSpecifier(ca.Key.SubscriptionId);
            }
            else if (resource is Template template)
            {
                return template.SubscriptionSpecifier;
            }
            else if (resource is WebhookNotification notification)
            {
                return notification.SubscriptionSpecifier;
            }
            else
            {
                return base.GetSpecifier(resource);
            }
        }
    }
}
