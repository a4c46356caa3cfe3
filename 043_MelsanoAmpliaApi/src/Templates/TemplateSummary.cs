/*
 * Summary view of a template: its id, subscription id, name, kind, format and validity settings,
 * without policies or parameters.
 */
using System;

namespace Melsano.Amplia.Api.Templates
{
    public class TemplateSummary : ITemplateSummary
    {
        public Guid Id { get; set; }

        public Guid SubscriptionId { get; set; }

        public string Name { get; set; }

        public CertificateKinds Kind { get; set; }

        public CertificateFormats Format { get; set; }

        public TimeSpan? Validity { get; set; }

        public bool AllowCustomValidity { get; set; }
    }
}
