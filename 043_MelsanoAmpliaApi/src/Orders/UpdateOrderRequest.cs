/*
 * Order update body generic over a CertificateParameters subtype: Parameters is required, while
 * CA, template, certificate copy and validity fields are optional.
 */
using Melsano.Amplia.Api.CertificateFormatting;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Orders
{
    public class UpdateOrderRequest<TParameters>
        where TParameters : CertificateParameters
    {
        public Guid? CAId { get; set; }

        public Guid? TemplateId { get; set; }

        public byte[] CopyFromCertificate { get; set; }

        [Required]
        public TParameters Parameters { get; set; }

        /// <summary>
        /// Both this and Validity are nullable, and nothing here stops sending both.
        /// </summary>
        public DateTimeOffset? ValidityEnd { get; set; }

        public TimeSpan? Validity { get; set; }
    }
}
