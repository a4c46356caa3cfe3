using Melsano.Amplia.Api.CertificateFormatting;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Orders
{
    /// <summary>
    /// Used when creating an <see cref="Api.Orders.OrderModel"/> for a user.
    /// </summary>
    /// <remarks>When "Subject" is specified, all other fields must be omitted.</remarks>
    public class CreateUserOrderRequest
    {
        /// <summary>
        /// The subject of the user to create the certificate order for.
        /// </summary>
        /// <remarks>(cpf|cnpj|phoneNumber).(account)</remarks>
        public string Subject { get; set; }

        /// <summary>
        /// Name, email, birth date, CPF and phone number describe the user when Subject is not
        /// sent; each is capped by its MaxLength validation.
        /// </summary>
        [MaxLength(200)]
        public string Name { get; set; }

        [MaxLength(200)]
        [EmailAddress]
        public string EmailAddress { get; set; }

        public DateTime? DateOfBirth { get; set; }

        /// <summary>
        /// At most 11 characters, so it holds the bare CPF digits with no punctuation.
        /// </summary>
        [MaxLength(11)]
        public string Cpf { get; set; }

        [MaxLength(20)]
        public string PhoneNumber { get; set; }
        /// <summary>
        /// A non-nullable Guid, so an omitted value binds as Guid.Empty and is not rejected by a
        /// Required check.
        /// </summary>
        public Guid CAId { get; set; }
        public Guid? TemplateId { get; set; }
        public DateTimeOffset? ValidityEnd { get; set; }
        public TimeSpan? Validity { get; set; }
    }
}
