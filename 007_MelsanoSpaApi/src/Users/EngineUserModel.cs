/*
 * A user: optional id, subject, name, email address, lock state, optional parent, typed root
 * roles, parent root roles as strings, and per-subscription access entries. Equality through
 * IEquatable compares Subject only, so two models with the same subject but different ids count as
 * equal.
 */
using Melsano.Spa.Api.Authorization;
using System;
using System.Collections.Generic;

namespace Melsano.Spa.Api.Users
{
    public class EngineUserModel<TSubscriptionAccessModel,TRootRoles> : IEquatable<EngineUserModel<TSubscriptionAccessModel, TRootRoles>>
    {
        public Guid? Id { get; set; }
        public virtual string Subject { get; set; }
        public virtual string Name { get; set; }
        public virtual string EmailAddress { get; set; }
        public virtual bool IsLocked { get; set; }
        public virtual Guid? ParentId { get; set; }
        public IEnumerable<TRootRoles> RootRoles { get; set; }
        public IEnumerable<string> ParentRootRoles { get; set; }
        public IEnumerable<TSubscriptionAccessModel> Subscriptions { get; set; }

        public bool Equals(EngineUserModel<TSubscriptionAccessModel, TRootRoles> other)
        {
            // other must not be null; the == comparison of strings is ordinal and case-sensitive,
            // and two null subjects are equal.
            return this.Subject == other.Subject;
        }
    }
}
