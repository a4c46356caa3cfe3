/*
 * Generic user view whose subscription access entry type and root role type are type parameters;
 * the non-generic UserModel fixes them to SubscriptionAccessModel and RootRoles. Id and ParentId
 * are nullable, and ParentRootRoles holds plain strings rather than the TRootRoles type.
 */
using FendaVan.Servicos.Api.Authorization;
using System;
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.Users
{
    public class UserModel : UserModel<SubscriptionAccessModel, RootRoles> { }

    public class UserModel<TSubscriptionAccessModel, TRootRoles>
    {
        public Guid? Id { get; set; }
        public string Subject { get; set; }
        public string Name { get; set; }
        public string Cpf { get; set; }
        public string EmailAddress { get; set; }
        public IEnumerable<TRootRoles> RootRoles { get; set; }
        public IEnumerable<string> ParentRootRoles {  get; set; }
        public IEnumerable<TSubscriptionAccessModel> Subscriptions { get; set; }
        public PaymentProfile PaymentProfile { get; set; }
        public Guid? ParentId { get; set; }
    }
}
