/*
 * Common template fields, read-only except Name; Validity is a nullable TimeSpan next to an
 * AllowCustomValidity flag.
 */
using System;

namespace Melsano.Amplia.Api.Templates
{
    public interface ITemplateSummary
    {
        Guid Id { get; }
        Guid SubscriptionId { get; }
        string Name { get; set; }
        CertificateKinds Kind { get; }
        CertificateFormats Format { get; }
        TimeSpan? Validity { get; }
        bool AllowCustomValidity { get; }
    }
}
