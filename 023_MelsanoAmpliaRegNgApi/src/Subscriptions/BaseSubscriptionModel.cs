using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Api.Contact;
using Melsano.AmpliaRegNg.Api.People;
using Melsano.Spa.Api.Entities;
using System;

namespace Melsano.AmpliaRegNg.Api.Subscriptions
{
    /// <summary>
    /// Fields shared by subscription views such as service places.
    /// </summary>
    public abstract class BaseSubscriptionModel
    {
        /// <summary>
        /// The responsaibility's identifier.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The responsability's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The responsability's status.
        /// </summary>
        /// <example>Enabled</example>
        public SubscriptionStatus Status { get; set; }

        /// <summary>
        /// The responsibility activation date.
        /// </summary>
        public DateTime? DispatchDate { get; set; }

        /// <summary>
        /// The responsability's corporate name.
        /// </summary>
        public string CorporateName { get; set; }
        /// <summary>
        /// The responsibility's contact.
        /// </summary>
        public ContactModel Contact { get; set; }

        /// <summary>
        /// The responsibility's address.
        /// </summary>
        public AddressModel Address { get; set; }

        /// <summary>
        /// Person responsible for the entity.
        /// </summary>
        public PersonModel Responsible { get; set; }

        /// <summary>
        /// Possible actions over entity.
        /// </summary>
        public SubscriptionActionPermissions Permissions { get; set; }

        /// <summary>
        /// Not nullable, so an entity with no parent carries Guid.Empty.
        /// </summary>
        public Guid ParentSubscriptionId { get; set; }
    }
}
