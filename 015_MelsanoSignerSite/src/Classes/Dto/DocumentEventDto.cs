/*
 * Pairs an event, typed with this site's subscription, agent and role types, with a user-agent
 * string.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Entities;

namespace Melsano.Signer.Site.Classes.Dto;

public record DocumentEventDto( Event<Subscription, Entities.Agent, SubscriptionAccess, EventTypes, EntityTypes, Roles, RootRoles> Event, string UserAgent );
