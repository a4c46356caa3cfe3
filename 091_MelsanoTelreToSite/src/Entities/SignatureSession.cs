/*
 * Persists a signature session as an Entity Framework entity, pairing each in-memory value with a
 * mapped column form. Offset timestamps are stored as UTC DateTime columns, the status enum as a
 * one-character code, and the metadata and option objects as JSON text, each through a property
 * pair that converts on every read and write. The return URL and callback argument are held only
 * in protected form, so callers pass an IDataProtectionProvider to set or read them. EnsureStatus
 * guards status-dependent operations, and GetSignatureOptionsData bundles the PDF and CMS
 * settings.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.TelreTo.Site.Classes;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Spa.Engine;

namespace Melsano.TelreTo.Site.Entities
{
    /// <summary>
    /// The indexes for this table are declared in the referenced configuration class.
    /// </summary>
    [EntityTypeConfiguration(typeof(SignatureSessionEntityTypeConfiguration))]
    public class SignatureSession
    {
        [Key]
        public Guid Id { get; set; }

        [MaxLength(Constants.ProductVersionMaxLength)]
        public string SystemVersion { get; set; }

        [MaxLength(Constants.ProductVersionMaxLength)]
        public string ClientVersion { get; set; }

        public Guid SubscriptionId { get; set; }

        public Subscription Subscription { get; set; }

        /// <summary>
        /// Built afresh from SubscriptionId on each read, so it needs no column and cannot drift
        /// from the stored ID.
        /// </summary>
        [NotMapped]
        public SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(this.SubscriptionId);

        [NotMapped]
        public DateTimeOffset DateCreated { get; set; }
        /// <summary>
        /// This is the mapped column; the getter converts to UTC and the setter reads the column
        /// back as UTC, so 10:00 +02:00 is stored as 08:00 and returns as 08:00 +00:00, the same
        /// instant with the original offset dropped.
        /// </summary>
        public DateTime DateCreatedUtc
        {
            get => DateCreated.UtcDateTime;
            set { DateCreated = new DateTimeOffset(value, TimeSpan.Zero); }
        }

        [NotMapped]
        public DateTimeOffset DateExpires { get; set; }
        public DateTime DateExpiresUtc
        {
            get => DateExpires.UtcDateTime;
            set { DateExpires = new DateTimeOffset(value, TimeSpan.Zero); }
        }

        [NotMapped]
        public DateTimeOffset? DateCompleted { get; set; }
        /// <summary>
        /// Nullable twin of the pattern above: a null column gives a null DateCompleted, and a null
        /// DateCompleted gives a null column.
        /// </summary>
        public DateTime? DateCompletedUtc
        {
            get => DateCompleted?.UtcDateTime;
            set => DateCompleted = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }

        [NotMapped]
        public DateTimeOffset? DateSignaturesStarted { get; set; }
        public DateTime? DateSignaturesStartedUtc
        {
            get => DateSignaturesStarted?.UtcDateTime;
            set => DateSignaturesStarted = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }

        [NotMapped]
        public SignatureSessionStatus Status { get; set; }
        /// <summary>
        /// The enum is stored as a code of at most one character, converted both ways by
        /// EnumEncoding; assigning StatusCode replaces Status.
        /// </summary>
        [MaxLength(1)]
        public string StatusCode
        {
            get => EnumEncoding.GetCode(Status);
            set => Status = EnumEncoding.GetValue<SignatureSessionStatus>(value);
        }

        public Guid SecurityContextId { get; set; }
        public SecurityContext SecurityContext { get; set; }

        /// <summary>
        /// Shared by the column's MaxLength and the size check in SetReturnUrl, so the two limits
        /// cannot diverge.
        /// </summary>
        const int ProtectedReturnUrlMaxLength = 2048;

        [MaxLength(ProtectedReturnUrlMaxLength)]
        public string ProtectedReturnUrl { get; set; }
        /// <summary>
        /// A null or empty URL clears the column. Otherwise the URL is protected first and the
        /// protected text is length-checked, because protection lengthens the input and a URL well
        /// under the limit can still exceed it. On failure ProtectedReturnUrl keeps its previous
        /// value.
        /// </summary>
        public void SetReturnUrl(string returnUrl, IDataProtectionProvider dataProtectionProvider)
        {
            if (string.IsNullOrEmpty(returnUrl))
            {
                ProtectedReturnUrl = null;
                return;
            }
            var protector = GetReturnUrlProtector(dataProtectionProvider);
            var protectedReturnUrl = protector.Protect(returnUrl);

            if (protectedReturnUrl.Length > ProtectedReturnUrlMaxLength)
            {
                throw new ArgumentException($"The given {nameof(returnUrl)} is too large (protection yielded {protectedReturnUrl.Length} characters, max is {ProtectedReturnUrlMaxLength})", nameof(returnUrl));
            }
            ProtectedReturnUrl = protectedReturnUrl;
        }
        /// <summary>
        /// Unprotect throws if the stored payload cannot be unprotected with the provider's current
        /// keys, so callers may see an exception rather than null.
        /// </summary>
        public string GetReturnUrl(IDataProtectionProvider dataProtectionProvider)
        {
            if (this.ProtectedReturnUrl == null) return null;
            var protector = GetReturnUrlProtector(dataProtectionProvider);
            return protector.Unprotect(this.ProtectedReturnUrl);
        }
        /// <summary>
        /// Set and Get both obtain their protector here, so they use the same purpose; a change
        /// here would make URLs stored earlier unreadable.
        /// </summary>
        static IDataProtector GetReturnUrlProtector(IDataProtectionProvider dataProtectionProvider)
        {
            return dataProtectionProvider.CreateSignatureSessionReturnUrlProtector();
        }

        [MaxLength(300)]
        public string AccessLinkFormat { get; set; }

        [MaxLength(2048)]
        public string ProtectedCallbackArgument { get; set; }
        /// <summary>
        /// Protection and its handling of null or empty input are delegated to Util;
        /// GetCallbackArgument reverses the same helper pair.
        /// </summary>
        public void SetCallbackArgument(string callbackArgument, IDataProtectionProvider dataProtectionProvider)
        {
            ProtectedCallbackArgument = Util.ProtectCallbackArgument(callbackArgument, dataProtectionProvider);
        }
        public string GetCallbackArgument(IDataProtectionProvider dataProtectionProvider)
        {
            return Util.UnprotectCallbackArgument(ProtectedCallbackArgument, dataProtectionProvider);
        }

        public Guid? CertificateId { get; set; }
        public Certificate Certificate { get; set; }

        public List<Signature> Signatures { get; set; }

        public bool DisableDownloads { get; set; }

        public bool CloudCertificatesOnly { get; set; }

        public bool EnableBackgroundProcessing { get; set; }

        public bool DisableUploads { get; set; }

        /// <summary>
        /// Starts as an empty collection, so a new session has usable metadata before any column
        /// value is loaded.
        /// </summary>
        [NotMapped]
        public NameValueCollection DocumentMetadata { get; set; } = new NameValueCollection();
        /// <summary>
        /// Stored as JSON of keys mapped to lists of values. A null collection serializes as an
        /// empty object, and a null or empty column yields an empty collection, so this path never
        /// sets DocumentMetadata to null.
        /// </summary>
        public string DocumentMetadataJson
        {
            get
            {
                var metadata = this.DocumentMetadata?.ToDictionary();
                if (metadata == null)
                {
                    metadata = new Dictionary<string, List<string>>();
                }
                return JsonConvert.SerializeObject(metadata);
            }
            set
            {
                NameValueCollection metadata;
                if (!string.IsNullOrEmpty(value))
                {
                    metadata = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(value).ToNameValueCollection();
                }
                else
                {
                    metadata = new NameValueCollection();
                }
                this.DocumentMetadata = metadata;
            }
        }

        [NotMapped]
        public List<CertificateRequirement> CertificateRequirements { get; set; }
        /// <summary>
        /// Only null is treated as absent here, so null round-trips as null while an empty list is
        /// stored as [] and comes back as an empty list.
        /// </summary>
        public string CertificateRequirementsJson
        {
            get
            {
                if (CertificateRequirements == null) return null;
                return JsonConvert.SerializeObject(CertificateRequirements);
            }
            set
            {
                CertificateRequirements = value != null ? JsonConvert.DeserializeObject<List<CertificateRequirement>>(value) : null;
            }
        }

        [NotMapped]
        public PdfSignatureOptions PdfSignatureOptions { get; set; }
        /// <summary>
        /// Null or empty JSON both give null options; null options are stored as a null column.
        /// </summary>
        public string PdfSignatureOptionsJson
        {
            get
            {
                if (PdfSignatureOptions == null) return null;
                return JsonConvert.SerializeObject(PdfSignatureOptions);
            }
            set
            {
                PdfSignatureOptions = !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<PdfSignatureOptions>(value) : null;
            }
        }

        [MaxLength(Constants.ThumbprintStrLength)]
        public string PdfSignatureVisualRepImageThumbprint { get; set; }

        [NotMapped]
        public CmsSignatureOptions CmsSignatureOptions { get; set; }
        public string CmsSignatureOptionsJson
        {
            get
            {
                if (CmsSignatureOptions == null) return null;
                return JsonConvert.SerializeObject(CmsSignatureOptions);
            }
            set
            {
                CmsSignatureOptions = !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<CmsSignatureOptions>(value) : null;
            }
        }

        /// <summary>
        /// The flag chooses the exception type: ApiException with the session-status error code for
        /// callers that report through the API, otherwise InvalidOperationException. The message
        /// includes both the actual and the required status.
        /// </summary>
        public void EnsureStatus(SignatureSessionStatus requiredStatus, bool throwApiException = false)
        {
            if (this.Status != requiredStatus)
            {
                var message = $"The status of signature session {this.Id} is {this.Status} (required: {requiredStatus})";
                throw throwApiException ? new ApiException(ErrorCodesV2.SignatureSessionStatusError, message) : new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Gathers the entity's current PDF and CMS options and the visual image thumbprint into
        /// one object; any of them may be null.
        /// </summary>
        public SignatureOptionsData GetSignatureOptionsData()
        {
            return new SignatureOptionsData
            {
                Pdf = this.PdfSignatureOptions,
                Cms = this.CmsSignatureOptions,
                PdfVisualRepImageThumbprint = this.PdfSignatureVisualRepImageThumbprint
            };
        }
    }
}
