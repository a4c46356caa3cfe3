/*
 * Describes a user with a nullable Id, Subject, Name, EmailAddress and Cpf, plus a list of
 * per-subscription access entries. Despite its name, RootRoles holds a RootSubscriptionAccessModel
 * with both Roles and InheritedRoles, not a RootRoles value.
 */
using Melsano.BStamper.Api.Authorization;
using System;
using System.Collections.Generic;

namespace Melsano.BStamper.Api.Users
{
    public class UserModel
    {
        public Guid? Id { get; set; }
        public string? Subject { get; set; }
        public string? Name { get; set; }
        public string? EmailAddress { get; set; }
        public string? Cpf { get; set; }
        public RootSubscriptionAccessModel? RootRoles { get; set; }
        public List<SubscriptionAccessModel>? Subscriptions { get; set; }
    }
}
