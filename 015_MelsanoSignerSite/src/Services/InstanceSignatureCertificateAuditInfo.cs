using Melsano.Pki;
using System.Text.RegularExpressions;

namespace Melsano.Signer.Site.Services
{
    /// <summary>
    /// The details of an instance signature certificate that are written into its audit entries.
    /// </summary>
    public class InstanceSignatureCertificateAuditInfo
    {
        public string Thumbprint { get; set; }
        public string SerialNumber { get; set; }
        public DateTimeOffset ValidityStart { get; set; }
        public DateTimeOffset ValidityEnd { get; set; }
        public string Subject { get; set; }
        public string Issuer { get; set; }

        /// <summary>
        /// Formats the details of a certificate.
        /// </summary>
        public static InstanceSignatureCertificateAuditInfo From(PKCertificate certificate)
        {
            return new InstanceSignatureCertificateAuditInfo
            {
                Thumbprint = InstanceSignatureCertificateAuditFormatter.FormatThumbprint(certificate.ThumbprintSHA256),
                SerialNumber = certificate.SerialNumber.ToString("X"),
                ValidityStart = certificate.ValidityStart,
                ValidityEnd = certificate.ValidityEnd,
                Subject = certificate.SubjectDisplayName,
                Issuer = certificate.IssuerDisplayName
            };
        }
    }

    /// <summary>
    /// Formats the details of an instance signature certificate change for the audit entry details.
    /// </summary>
    public static class InstanceSignatureCertificateAuditFormatter
    {
        /// <summary>
        /// The maximum length of an audit entry details.
        /// </summary>
        public const int MaxLength = 1024;

        /// <summary>
        /// A truncated name keeps at least this many characters before the ellipsis; with less room
        /// the segment is left out.
        /// </summary>
        private const int MinNameLength = 8;

        private const string Ellipsis = "...";

        /// <summary>
        /// This must match the "entry {entryId}" text written by the formatters below, or
        /// ParseEntryId returns null for those entries.
        /// </summary>
        private static readonly Regex EntryIdPattern = new Regex(@"entry (instance-signature-certificate-[0-9a-fA-F-]+\.json)");

        /// <summary>
        /// This only matches details that start with the new certificate, and only uppercase hex,
        /// which FormatThumbprint produces.
        /// </summary>
        private static readonly Regex NewThumbprintPattern = new Regex(@"^new: thumbprint ([0-9A-F]+);");

        /// <summary>
        /// Formats the thumbprint of a certificate.
        /// </summary>
        public static string FormatThumbprint(byte[] thumbprint)
        {
            // Uppercase hex with no separators, two characters per byte, so a 32-byte SHA-256 hash
            // gives 64 characters.
            return Convert.ToHexString(thumbprint);
        }

        /// <summary>
        /// Parses the instance signature certificate change entry ID of an audit entry details.
        /// </summary>
        public static string ParseEntryId(string details)
        {
            var match = details == null ? null : EntryIdPattern.Match(details);
            return match?.Success == true ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// Parses the thumbprint of the newly installed certificate of an activation audit entry details.
        /// </summary>
        public static string ParseNewThumbprint(string details)
        {
            var match = details == null ? null : NewThumbprintPattern.Match(details);
            return match?.Success == true ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// Formats the details of a replacement audit entry.
        /// </summary>
        public static string FormatReplacement(
            InstanceSignatureCertificateAuditInfo replacement,
            string entryId,
            InstanceSignatureCertificateAuditInfo previous,
            bool previousUnreadable)
        {
            // An unreadable previous certificate is told apart from there being none.
            var previousSegment = previous != null
                ? $"previous: thumbprint {previous.Thumbprint}; serial {previous.SerialNumber}"
                : previousUnreadable ? "previous: unreadable" : "previous: none";

            // The output keeps this list order. Priority only decides which optional segments get
            // the remaining space; a lower number is served first.
            var segments = new List<Segment>
            {
                new Segment($"new: thumbprint {replacement.Thumbprint}; serial {replacement.SerialNumber}; {formatValidity(replacement)}; entry {entryId}"),
                new Segment("subject", replacement.Subject, priority: 1),
                new Segment("issuer", replacement.Issuer, priority: 2),
                new Segment(previousSegment)
            };

            if (previous != null)
            {
                // With no label, the validity text is written without a prefix.
                segments.Add(new Segment(label: null, formatValidity(previous), priority: 3));
                segments.Add(new Segment("subject", previous.Subject, priority: 4));
                segments.Add(new Segment("issuer", previous.Issuer, priority: 5));
            }

            return compose(segments);
        }

        /// <summary>
        /// Formats the details of a removal audit entry.
        /// </summary>
        public static string FormatRemoval(InstanceSignatureCertificateAuditInfo removed, string entryId, bool removedUnreadable)
        {
            if (removed == null)
            {
                // Without certificate details the text stays short, so compose is not needed.
                return $"removed: {(removedUnreadable ? "unreadable" : "none")}; entry {entryId}";
            }

            return compose(new List<Segment>
            {
                new Segment($"removed: thumbprint {removed.Thumbprint}; serial {removed.SerialNumber}; {formatValidity(removed)}; entry {entryId}"),
                new Segment("subject", removed.Subject, priority: 1),
                new Segment("issuer", removed.Issuer, priority: 2)
            });
        }

        /// <summary>
        /// Formats the details of a rejection audit entry.
        /// </summary>
        public static string FormatRejection(string errorCode, int fileSizeInBytes, InstanceSignatureCertificateAuditInfo attempted)
        {
            var segments = new List<Segment>
            {
                new Segment($"rejected: error {errorCode}; file size {fileSizeInBytes} bytes")
            };

            if (attempted != null)
            {
                segments.Add(new Segment($"attempted: thumbprint {attempted.Thumbprint}; serial {attempted.SerialNumber}; {formatValidity(attempted)}"));
                segments.Add(new Segment("subject", attempted.Subject, priority: 1));
                segments.Add(new Segment("issuer", attempted.Issuer, priority: 2));
            }

            return compose(segments);
        }

        private static string formatValidity(InstanceSignatureCertificateAuditInfo info)
        {
            // The values are converted to UTC, so the literal Z suffix is correct.
            return $"valid {info.ValidityStart.UtcDateTime:yyyy-MM-ddTHH:mm:ssZ} to {info.ValidityEnd.UtcDateTime:yyyy-MM-ddTHH:mm:ssZ}";
        }

        /// <summary>
        /// Composes the segments into the entry details, fitting the optional segments into the
        /// remaining space in the order of their priority.
        /// </summary>
        private static string compose(List<Segment> segments)
        {
            // Each required segment is counted with one separator. If the required text alone is
            // longer than MaxLength, available is negative and every optional segment is dropped.
            var available = MaxLength - segments.Where(s => s.IsRequired).Sum(s => s.Text.Length + Segment.Separator.Length);

            // A segment that does not fit is skipped, but a later, shorter one may still fit in
            // the space left.
            foreach (var segment in segments.Where(s => !s.IsRequired).OrderBy(s => s.Priority))
            {
                available -= segment.FitInto(available);
            }

            // Optional segments that were not fitted keep a null Text and are left out of the
            // join.
            var details = string.Join(Segment.Separator, segments.Where(s => s.Text != null).Select(s => s.Text));

            // The required segments are never shortened individually, so an overlong result is cut
            // at MaxLength.
            return details.Length <= MaxLength ? details : details.Substring(0, MaxLength);
        }

        private class Segment
        {
            public const string Separator = "; ";

            private readonly string label;
            private readonly string value;

            public string Text { get; private set; }

            public bool IsRequired { get; }

            public int Priority { get; }

            public Segment(string text)
            {
                Text = text;
                IsRequired = true;
            }

            public Segment(string label, string value, int priority)
            {
                this.label = label;
                this.value = value;
                Priority = priority;
            }

            /// <summary>
            /// Fits the segment into the available space, truncating its value when necessary.
            /// Returns the length used, 0 when there is no value or not enough space.
            /// </summary>
            public int FitInto(int available)
            {
                // An empty value leaves Text null, so the segment is left out.
                if (string.IsNullOrEmpty(value))
                {
                    return 0;
                }

                var prefix = label == null ? string.Empty : label + " ";
                // For example, with 50 available and the label "subject": 50 - 2 - 8 = 40, so a
                // 60-character value becomes its first 37 characters plus "...".
                var availableForValue = available - Separator.Length - prefix.Length;

                if (availableForValue >= value.Length)
                {
                    Text = prefix + value;
                }
                else if (availableForValue >= MinNameLength + Ellipsis.Length)
                {
                    Text = prefix + value.Substring(0, availableForValue - Ellipsis.Length) + Ellipsis;
                }
                else
                {
                    return 0;
                }

                // The length used includes the separator, matching what the caller subtracts.
                return Text.Length + Separator.Length;
            }
        }
    }
}
