/*
 * Common template input: a required name, an optional validity span with a custom-validity switch,
 * and a list of certificate policies.
 */
using Melsano.Amplia.Api.Orders;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Templates
{
    public abstract class BaseTemplateData
    {
        [Required]
        public string Name { get; set; }

        public TimeSpan? Validity { get; set; }

        public bool AllowCustomValidity { get; set; }

        public List<CertificatePolicyModel> Policies { get; set; }
    }
}
