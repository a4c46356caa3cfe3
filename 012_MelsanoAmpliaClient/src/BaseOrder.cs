/*
 * Holds the fields shared by all certificate orders, built from either the older OrderModel or the
 * newer BaseOrderModel2. Only the newer model supplies key media constraints, so a flag records
 * whether they were set, and reading them from an order built from the older model throws.
 */
using System;
using System.Collections.Generic;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Orders;

namespace Melsano.Amplia.Client
{
    /// <summary>
    /// Represents a request to issue a certificate.
    /// </summary>
    public abstract class BaseOrder
    {
        /// <summary>
        /// Backing list for KeyMediaConstraints. It is assigned only by the BaseOrderModel2
        /// constructor and may still be null there if the model's list is null.
        /// </summary>
        private List<KeyMedia> _keyMediaConstraints;
        /// <summary>
        /// Separates "never loaded" from "loaded as null", since the list alone cannot tell these
        /// cases apart.
        /// </summary>
        private bool _keyMediaConstraintsInitialized = false;

        public Guid Id{ get; set; }
        public Guid? CAId { get; set; }
        public Guid? TemplateId{ get; set; }
        [Obsolete("Use property Alias instead")]
        public string Name { get => Alias; set => Alias = value; }
        public string Alias { get; set; }
        public string EmailAddress { get; set; }
        public Guid? CertificateId { get; set; }
        public OrderStatus Status { get; set; }
        public bool IssuePendingApproval { get; set; }
        public List<KeyMedia> KeyMediaConstraints {
            get
            {
                // An order built from OrderModel leaves the flag false, so the getter throws
                // instead of returning null.
                if(!_keyMediaConstraintsInitialized)
                {
                    throw new InvalidOperationException("The KeyMediaConstraints property is not available when using deprecated methods.");
                }

                return _keyMediaConstraints;
            }
        }

        internal BaseOrder(OrderModel model)
        {
            Id = model.Id;
            CAId = model.CAId;
            TemplateId = model.TemplateId;
            Alias = model.Alias;
            EmailAddress = model.EmailAddress;
            CertificateId = model.CertificateId;
            Status = model.Status;
            IssuePendingApproval = model.IssuePendingApproval;
        }
        internal BaseOrder(BaseOrderModel2 model)
        {
            Id = model.Id;
            CAId = model.CAId;
            TemplateId = model.TemplateId;
            Alias = model.Alias;
            EmailAddress = model.EmailAddress;
            CertificateId = model.CertificateId;
            Status = model.Status;
            IssuePendingApproval = model.IssuePendingApproval;
            _keyMediaConstraints = model.KeyMediaConstraints;
            // Set last, after the list is assigned, so the getter returns whatever the model
            // supplied.
            _keyMediaConstraintsInitialized = true;
        }
    }
}
