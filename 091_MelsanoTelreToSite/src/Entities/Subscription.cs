using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Documents;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi.Settings;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Melsano.TelreTo.Site.Entities
{
    /// <summary>
    /// Represents a TELRETO subscription
    /// </summary>
    public class Subscription : EngineSubscription, ISubscription
    {
        private string name;
        /// <summary>
        /// The subscription name
        /// </summary>
        [Required]
        [MaxLength(300)]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                // Keeping NormalizedName in step here means every assignment to Name, including
                // the one made when the entity is loaded, refreshes it. A null name leaves
                // NormalizedName null.
                NormalizedName = value?.DbNormalize();
            }
        }

        /// <summary>
        /// The normalized subscription name (lowercase with accents removed)
        /// </summary>
        [MaxLength(300)]
        public string NormalizedName { get; private set; }

        /// <summary>
        /// An alias for this subscription
        /// </summary>
        [MaxLength(300)]
        public string Alias { get; set; }

        /// <summary>
        /// A list with the file name patterns which the subscription will accept
        /// </summary>
        [NotMapped]
        public List<AcceptableFileNamePattern> AcceptableFileNamePatterns { get; set; }
        /// <summary>
        /// Database-friendly representation of the AcceptableFileNamePatterns property in JSON
        /// </summary>
        public string AcceptableFileNamePatternsJson
        {
            get
            {
                // A null list maps to a null column rather than "[]", so an empty list and no list
                // stay distinct only while the list is non-null.
                if(AcceptableFileNamePatterns == null)
                {
                    return null;
                }
                return JsonConvert.SerializeObject(AcceptableFileNamePatterns);
            }
            set
            {
                // Both an empty string and a null column read back as a null list, so an empty
                // column never yields an empty list.
                AcceptableFileNamePatterns = !string.IsNullOrEmpty(value) ?
                    JsonConvert.DeserializeObject<List<AcceptableFileNamePattern>>(value) :
                    null;
            }
        }

        /// <summary>
        /// Webhook settings for this subscription
        /// When null, the subscription does not use webhook notifications.
        /// </summary>
        [NotMapped]
        public WebhookSettings WebhookSettings { get; set; }
        /// <summary>
        /// Database-friendly representation of the WebhookSettings property in JSON
        /// </summary>
        public string WebhookSettingsJson
        {
            get
            {
                if (WebhookSettings == null)
                {
                    return null;
                }
                return JsonConvert.SerializeObject(WebhookSettings);
            }
            set
            {
                // An empty or null column means no webhook, and IsWebhookEnabled then reports
                // false.
                WebhookSettings = !string.IsNullOrEmpty(value) ?
                    JsonConvert.DeserializeObject<WebhookSettings>(value) :
                    null;
            }
        }

        /// <summary>
        /// Whether the subscription has a webhook configured and enabled
        /// </summary>
        [NotMapped]
        public bool IsWebhookEnabled
        {
            get
            {
                // Settings that are present but disabled also count as not enabled.
                return WebhookSettings?.Enabled ?? false;
            }
        }

        /// <summary>
        /// Configurations to enable the dev-oriented file validation API for this subscription
        /// </summary>
        [NotMapped]
        public FileValidationApiSettings FileValidationApiSettings { get; set; }
        /// <summary>
        /// Database-friendly representation of the FileValidationApiSettings property in JSON
        /// </summary>
        public string FileValidationApiSettingsJson
        {
            get
            {
                if (FileValidationApiSettings == null)
                {
                    return null;
                }
                return JsonConvert.SerializeObject(FileValidationApiSettings);
            }
            set
            {
                // An empty or null column leaves the settings null, and IsFileValidationApiEnabled
                // then reports false.
                if (!string.IsNullOrEmpty(value))
                {
                    FileValidationApiSettings = JsonConvert.DeserializeObject<FileValidationApiSettings>(value);
                }
                else
                {
                    FileValidationApiSettings = null;
                }
            }
        }

        /// <summary>
        /// Whether the subscription has the dev-file-validator configured and enabled
        /// </summary>
        [NotMapped]
        public bool IsFileValidationApiEnabled
        {
            get
            {
                return FileValidationApiSettings?.Enabled ?? false;
            }
        }

        /// <summary>
        /// A collection of properties about how dates should be shown in the system's UI
        /// </summary>
        [NotMapped]
        public DateTimeSettings DateTimeSettings { get; set; }
        /// <summary>
        /// Database-friendly representation of the DateTimeSettings property in JSON
        /// </summary>
        public string DateTimeSettingsJson
        {
            get
            {
                if (this.DateTimeSettings == null)
                {
                    return null;
                }
                return JsonConvert.SerializeObject(this.DateTimeSettings);
            }
            set
            {
                // Unlike the other JSON columns, an empty or null column yields default settings
                // rather than null. A later read of the getter will then write those defaults back
                // instead of null.
                this.DateTimeSettings = !string.IsNullOrEmpty(value) ?
                    JsonConvert.DeserializeObject<DateTimeSettings>(value) :
                    new DateTimeSettings();
            }
        }

        /// <summary>
        /// Whether the applications associated to the subscription can use a dev-oriented
        /// proxy to the FaceTec API, in order to perform biometric acquisitions directly.
        /// </summary>
        public bool CanUseFaceTecProxy { get; set; }

        /// <summary>
        /// If the release the subscription uses supports Video Identifications
        /// </summary>
        public bool? CanUseVideoIdentifications { get; set; }

        /// <summary>
        /// If the release the subscription uses supports Biometric Sessions
        /// </summary>
        public bool? CanPerformBioSessions { get; set; }

        /// <summary>
        /// Type of document to be prepared with the document key
        /// </summary>
        [NotMapped]
        public DocumentKeyTypes? DocumentKeyType { get; set; }
        /// <summary>
        /// Database-friendly string represantation of the DocumentKeyType property
        /// </summary>
        [MaxLength(8)]
        public string DocumentKeyTypeCode
        {
            get
            {
                if (DocumentKeyType == null) return null;
                return DocumentKeyType.Value.GetCode();
            }
            set
            {
                // An empty or null code clears the key type. Any other code is mapped through
                // GetValue, so an unrecognised code is handled however GetValue handles it.
                DocumentKeyType = string.IsNullOrEmpty(value) ? null :
                    value.GetValue<DocumentKeyTypes>();
            }
        }

        /// <summary>
        /// Identifier of the default security context
        /// </summary>
        public Guid? DefaultSecurityContextId { get; set; }
        /// <summary>
        /// The default security context
        /// </summary>
        public SecurityContext DefaultSecurityContext { get; set; }

        /// <summary>
        /// Whether there is a default security context
        /// </summary>
        [NotMapped]
        public bool HasDefaultSecurityContext => DefaultSecurityContextId != null;

        /// <summary>
        /// If the certificate revocation status for certificates of unknown CAs should be ignored by default after
        /// the certificate chain building
        /// </summary>
        public bool? IgnoreRevocationStatusUnknownByDefault { get; set; }

        /// <summary>
        /// The theme to be used when looking at the frontoffice
        /// </summary>
        [MaxLength(3)]
        public string Theme { get; set; }

        /// <summary>
        /// Numeric version of the assets (such as CSS and logo images).
        /// Used to invalidate caches that will appear as broken images or non existend CSS files
        /// otherwise.
        /// </summary>
        public int AssetsVersion { get; set; }

        /// <summary>
        /// Logo image that works in light mode
        /// </summary>
        [NotMapped]
        public UploadModel LightLogo { get; set; }
        /// <summary>
        /// Database-friendly representaiton of the LightLogo property in JSON
        /// </summary>
        public string LightLogoJson
        {
            get
            {
                // The cast to object forces a reference comparison, so any == operator that
                // UploadModel may define is bypassed.
                if ((object)LightLogo == null) return null;
                return JsonConvert.SerializeObject(LightLogo);
            }
            set
            {
                LightLogo = !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<UploadModel>(value) : null;
            }
        }

        /// <summary>
        /// Logo image that works in dark mode
        /// </summary>
        [NotMapped]
        public UploadModel DarkLogo { get; set; }
        /// <summary>
        /// Database-friendly representaiton of the DarkLogo property in JSON
        /// </summary>
        public string DarkLogoJson
        {
            get
            {
                if ((object)DarkLogo == null) return null;
                return JsonConvert.SerializeObject(DarkLogo);
            }
            set
            {
                DarkLogo = !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<UploadModel>(value) : null;
            }
        }

        /// <summary>
        /// Returns an asset based on its ID
        /// </summary>
        /// <param name="name">"light-logo" or "dark-logo"</param>
        public UploadModel GetAsset(string name)
        {
            // Any name other than these two exact, case-sensitive strings returns null.
            switch (name)
            {
                case "light-logo":
                    return LightLogo;

                case "dark-logo":
                    return DarkLogo;
            }
            return null;
        }

        /// <summary>
        /// Sets the value of an asset
        /// </summary>
        public void SetAsset(SubscriptionAssetTypes name, UploadModel asset)
        {
            // Asset types with no case here are ignored silently and nothing is stored.
            switch (name)
            {
                case SubscriptionAssetTypes.LightLogo:
                    this.LightLogo = asset;
                    break;

                case SubscriptionAssetTypes.DarkLogo:
                    this.DarkLogo = asset;
                    break;
            }
        }

        /// <summary>
        /// Policy for watemarking the signature page of PAdES signatures
        /// </summary>
        [NotMapped]
        public PdfMarkingPolicies? PdfMarkingPolicy { get; set; }
        /// <summary>
        /// Database-friendly string represantation of the PdfMarkingPolicy property
        /// </summary>
        [MaxLength(1)]
        public string PdfMarkingPolicyCode
        {
            get
            {
                if (PdfMarkingPolicy == null) return null;
                return PdfMarkingPolicy.Value.GetCode();
            }
            set
            {
                // An empty or null code clears the policy, meaning no marking policy is set.
                PdfMarkingPolicy = string.IsNullOrEmpty(value) ? null :
                    value.GetValue<PdfMarkingPolicies>();
            }
        }

        /// <summary>
        /// Background color to use on the PDF watermark
        /// </summary>
        [MaxLength(8)]
        public string PdfWatermarkBackgroundColor { get; set; }

        /// <summary>
        /// Opacity (amount of transparency) to use on the PDF watermark background
        /// </summary>
        public double? PdfWatermarkBackgroundOpacity { get; set; }

        /// <summary>
        /// Opacity (amount of transparency) to use on the PDF watermark white overlay and borders
        /// </summary>
        public double? PdfWhiteOverlayOpacity { get; set; }

        /// <summary>
        /// Dimensions, in mm, of the QR Code added to the watermark
        /// </summary>
        public double? PdfQRCodeSize { get; set; }

        /// <summary>
        /// Margin to add around the QR code in the PDF signature watermark, as
        /// a multiple of the QR code size. Example: a value of 0.1 will add 10%
        /// of the QR code size as margin around it.
        /// </summary>
        public double? PdfQRCodeMargin { get; set; }

        /// <summary>
        /// The margin, in millimeters, to leave between the left edge of the watermark rectangle and text/images it contains
        /// </summary>
        public double? PdfLeftMargin { get; set; }

        /// <summary>
        /// The margin, in millimeters, to leave between the top edge of the watermark rectangle and text/images it contains
        /// </summary>
        public double? PdfTopMargin { get; set; }

        /// <summary>
        /// An image to be placed on the beginning of the watermark
        /// </summary>
        [NotMapped]
        public UploadModel PdfWatermarkImage { get; set; }
        /// <summary>
        /// Database-friendly representaiton of the PdfWatermarkImage property in JSON
        /// </summary>
        public string PdfWatermarkImageJson
        {
            get
            {
                if ((object)PdfWatermarkImage == null) return null;
                return JsonConvert.SerializeObject(PdfWatermarkImage);
            }
            set
            {
                PdfWatermarkImage = !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<UploadModel>(value) : null;
            }
        }

        /// <summary>
        /// The minimum number of days the user should keep his archival signature without extending it so that he is
        /// notified that he has to extend the signature in order to guarantee its continued validity.
        /// </summary>
        public int? MinDaysToExtendArchivalSignature { get; set; }

        /// <summary>
        /// Sub CAs of the PKI
        /// </summary>
        public List<SubCA> SubCAs { get; set; }

        /// <summary>
        /// Default document metadata that is applied to all documents when uploading them to the portal,
        /// if they aren't set with their own metadata.
        /// </summary>
        [NotMapped]
        public NameValueCollection DefaultDocumentMetadata { get; set; } = new NameValueCollection();
        /// <summary>
        /// Database-friendly representation of the DefaultDocumentMetadata property in JSON
        /// </summary>
        public string DefaultDocumentMetadataJson
        {
            get
            {
                // A null collection is written as "{}" rather than null, so this column is never
                // null after a save.
                var defaultDocumentMetadata = this.DefaultDocumentMetadata?.ToDictionary();
                if (defaultDocumentMetadata == null) defaultDocumentMetadata = new Dictionary<string, List<string>>();
                return JsonConvert.SerializeObject(defaultDocumentMetadata);
            }
            set
            {
                // An empty column yields an empty collection, never null, so callers can add
                // entries without checking first.
                this.DefaultDocumentMetadata = !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(value).ToNameValueCollection() : new NameValueCollection();
            }
        }

        /// <summary>
        /// Whether FaceTec biometric data is stored
        /// </summary>
        public bool StoreFaceTecBiometricData => true;

        /// <summary>
        /// The FaceTec minimum match level to use in selfie validations of Remote BioSessions.
        /// If set to null, TELRETO will figure out an appropriate value.
        /// </summary>
        public int? Enrollment2dValidationFaceTecMinMatchLevel { get; set; }

        /// <summary>
        /// The minimum match level to accept a FaceTec Liveness OR 3D-2D or Portrait ISO strategy in an authentication.
        /// If set to null, the default TELRETO level will be used.
        /// </summary>
        public int? AuthenticationFaceTecMatch3d2dMinMatchLevel { get; set; }

        /// <summary>
        /// The minimum match level to accept a FaceTec Portrait ISO OR 2D-2D/Observer strategy in an authentication.
        /// If set to null, the default TELRETO level will be used.
        /// </summary>
        public int? AuthenticationFaceTecMatch2d2dMinMatchLevel { get; set; }

        /// <summary>
        /// Whether to verify the face identity using an external face identity provider (and not just FaceTec) in an authentication
        /// when the match falls under the FaceTec match level. 
        /// </summary>
        public bool? AuthenticationVerifyFaceIdentityExternallyOnNoMatch { get; set; }

        /// <summary>
        /// The FaceTec minimum match level to accept a document ISO strategy in an authentication.
        /// If set to null, the default TELRETO level will be used.
        /// </summary>
        public int? DocumentFaceMatch2d2dMinMatchLevel { get; set; }

        /// <summary>
        /// The FaceTec minimum match level to accept a FaceTec Liveness or document Liveness strategy in an authentication.
        /// If set to null, the default TELRETO level will be used.
        /// </summary>
        public int? DocumentFaceMatch3d2dMinMatchLevel { get; set; }

        /// <summary>
        /// The minimum match level a DataValid GOOD match for a document authentication.
        /// If set to null, the default TELRETO level will be used.
        /// </summary>
        public float? DatavalidGoodMatchMinLevel { get; set; }

        /// <summary>
        /// The minimum match level a DataValid UNCERTAIN match for a document authentication.
        /// If set to null, the default TELRETO level will be used.
        /// </summary>
        public float? DatavalidUncertainMatchMinLevel { get; set; }

        /// <summary>
        /// The LBPRank threshold necessary for a GOOD match for document authentications when using Fort Face.
        /// If set to null, the default TELRETO level will be used.
        /// </summary>
        public int? FortFaceGoodMatchMinRank { get; set; }

        /// <summary>
        /// The LBPRank threshold necessary for an UNCERTAIN match for document authentications when using Fort Face.
        /// If set to null, the default TELRETO level will be used.
        /// </summary>
        public int? FortFaceUncertainMatchMinRank { get; set; }

        /// <summary>
        /// Whether to verify the face identity using an external face identity provider (and not just FaceTec)
        /// by default in an authentication.
        /// </summary>
        public bool? DefaultVerifyFaceIdentityExternally { get; set; }

        /// <summary>
        /// Whether to use FaceTec's lower quality (and thus faster) authentication.
        /// </summary>
        public bool? UseLowQualityFaceAuthentication { get; set; }

        /// <summary>
        /// Whether the BioSession should use FaceTec Device SDK or Web Client only
        /// </summary>
        [NotMapped]
        public BioSessionPlatformPreferences? BioSessionPlatformPreference { get; set; }
        /// <summary>
        /// Database-friendly string represantation of the BioSessionPlatformPreference property
        /// </summary>
        [MaxLength(3)]
        public string BioSessionPlatformPreferenceCode
        {
            get
            {
                // Unlike the other code columns, an empty string is passed to GetValue rather than
                // treated as null.
                return BioSessionPlatformPreference?.GetCode();
            }
            set
            {
                BioSessionPlatformPreference = value?.GetValue<BioSessionPlatformPreferences>();
            }
        }

        /// <summary>
        /// The preferred face capture provider (currently just FaceTec or Valid).
        /// This preference may not be respected if the capture doesn't support that provider.
        /// </summary>
        [NotMapped]
        public FaceCaptureProviders? PreferredFaceCaptureProvider { get; set; }
        /// <summary>
        /// Database-friendly string represantation of the PreferredFaceCaptureProvider property
        /// </summary>
        [MaxLength(8)]
        public string PreferredFaceCaptureProviderCode
        {
            get
            {
                return PreferredFaceCaptureProvider?.GetCode();
            }
            set
            {
                PreferredFaceCaptureProvider = value?.GetValue<FaceCaptureProviders>();
            }
        }

        /// <summary>
        /// The external provider used for face identity verification.
        /// If null, will use TELRETO level defaults. Use FaceIdentityVerificationProviders.None to disable.
        /// </summary>
        [NotMapped]
        public FaceIdentityVerificationProviders? FaceIdentityVerificationProvider { get; set; }
        /// <summary>
        /// Database-friendly string represantation of the FaceIdentityVerificationProvider property
        /// </summary>
        [MaxLength(5)]
        public string FaceIdentityVerificationProviderCode
        {
            get
            {
                return FaceIdentityVerificationProvider?.GetCode();
            }
            set
            {
                // Surrounding whitespace is trimmed before the lookup, which allows for padded
                // values in the column.
                FaceIdentityVerificationProvider = value?.Trim().GetValue<FaceIdentityVerificationProviders>();
            }
        }

        /// <summary>
        /// The date:time, defined by the fiscal year, from which the subscription can start being charged
        /// </summary>
        public DateTime? InvoicingStartDateUtc { get; set; }

        /// <summary>
        /// The value of LastInvoicingLockDateUtc is copied here to be used as a optimistic concurrency lock
        /// </summary>
        [ConcurrencyCheck]
        public Guid? LastInvoicingLockId { get; set; }

        /// <summary>
        /// Database-friendly representation of the BioSessionReturnUrlWhitelistedAuthorities property in CSV
        /// </summary>
        public string BioSessionReturnUrlAuthorityWhitelist
        {
            get
            {
                // Both a null list and an empty list are stored as null.
                if(BioSessionReturnUrlWhitelistedAuthorities?.Count > 0)
                {
                    return string.Join(",", BioSessionReturnUrlWhitelistedAuthorities);
                }
                return null;
            }
            set
            {
                // A null column reads back as an empty list, not null. The values are split on
                // commas only and are not trimmed, so an entry such as "a.com, b.com" keeps the
                // leading space.
                BioSessionReturnUrlWhitelistedAuthorities = string.IsNullOrEmpty(value) ?
                    new List<string>() :
                    value.Split(",").ToList();
            }
        }
        /// <summary>
        /// Any value set here will determine the whitelisted authorities (URL host+port) of valid RedirectURLs in BioSessions.
        /// </summary>
        [NotMapped]
        public List<string> BioSessionReturnUrlWhitelistedAuthorities { get; set; }

        /// <summary>
        /// The date, a potential value of LastInvoicingLockDateUtc, that is loaded from the DB and is compared
        /// with the check in Subscription's concurrency check
        /// </summary>
        [NotMapped]
        public DateTimeOffset? LastInvoicingLockDate { get; set; }
        /// <summary>
        /// The date and time in UTC indicating that a "invoicing snapshot" (comprising all transactions up to that point) is being
        /// calculated and cannot be downloaded. This is null when there is not calculation in progress.
        /// </summary>
        public DateTime LastInvoicingLockDateUtc
        {
            get
            {
                // When no lock is set, the column holds default(DateTime) and never NULL.
                return LastInvoicingLockDate?.UtcDateTime ?? default(DateTime);
            }
            set
            {
                // default(DateTime) is read back as "no lock". Any other value is taken as UTC,
                // whatever its Kind, with a zero offset.
                LastInvoicingLockDate = value == default(DateTime) ? null : new DateTimeOffset(value, TimeSpan.Zero);
            }
        }

        /// <summary>
        /// The date and time in UTC indicating that a "invoicing snapshot" (comprising all transactions up to that point) is available
        /// for download.
        /// </summary>
        [NotMapped]
        public DateTimeOffset? LastInvoicingCompleteDate { get; set; }
        /// <summary>
        /// The date and time in UTC indicating that a "invoicing snapshot" (comprising all transactions up to that point) is available
        /// for download.
        /// </summary>
        public DateTime LastInvoicingCompleteDateUtc
        {
            get
            {
                // An absent completion date is stored as default(DateTime).
                return LastInvoicingCompleteDate?.UtcDateTime ?? default(DateTime);
            }
            set
            {
                // As with the lock date, default(DateTime) means absent and other values are taken
                // as UTC.
                LastInvoicingCompleteDate = value == default(DateTime) ? null : new DateTimeOffset(value, TimeSpan.Zero);
            }
        }

        /// <summary>
        /// Bio Subject Identifier formats to restrict oneself to. When empty, restricts one to no Identifiers at all;
        /// Can be null to indicate no limitations.
        /// </summary>
        [NotMapped]
        public HashSet<BioSubjectIdentifierFormats> AllowedBioSubjectIdentifierFormats { get; set; }
        /// <summary>
        /// Database-friendly representation of the AllowedBioSubjectIdentifierFormats property in CSV
        /// </summary>
        [MaxLength(50)]
        public string AllowedBioSubjectIdentifierFormatsStr
        {
            get
            {
                // Only a non-empty set is stored. An empty set, which means no formats are
                // allowed, is stored as null and reads back as null, which means no limits. An
                // empty restriction therefore becomes unrestricted after a save.
                if (AllowedBioSubjectIdentifierFormats?.Count > 0)
                {
                    return string.Join(",", AllowedBioSubjectIdentifierFormats.ToList().ConvertAll(x => x.GetCode()));
                }
                return null;
            }
            set
            {
                // A null or empty column gives a null set, meaning no limitation. Duplicate codes
                // collapse into a single set entry.
                AllowedBioSubjectIdentifierFormats = string.IsNullOrEmpty(value) ?
                    null :
                    new HashSet<BioSubjectIdentifierFormats>(value.Split(",").ToList().ConvertAll(x => x.GetValue<BioSubjectIdentifierFormats>()));
            }
        }

        /// <summary>
        /// Database-friendly representation of the RestrictedTimestampTiersAllowed property in CSV
        /// </summary>
        public string RestrictedTimestampTiersAllowedStr
        {
            get
            {
                // An empty list is stored as null, the same as a null list.
                if (RestrictedTimestampTiersAllowed?.Count > 0)
                {
                    return string.Join(",", RestrictedTimestampTiersAllowed);
                }
                return null;
            }
            set
            {
                // A null column reads back as an empty list, not null, so after a reload the null
                // "no restrictions" state described below is never seen.
                RestrictedTimestampTiersAllowed = string.IsNullOrEmpty(value) ?
                    new List<string>() :
                    value.Split(",").ToList();
            }
        }

        /// <summary>
        /// When null, no restrictions apply. Otherwise there is a list of timestamp URLs that this subscription can use in the
        /// requests it performs
        /// </summary>
        [NotMapped]
        public List<string> RestrictedTimestampTiersAllowed { get; set; }

        /// <summary>
        /// Databses that are configured at FaceTec to perform 1:N identification
        /// </summary>
        public List<FaceTecAbisDatabase> FaceTecAbisDatabases { get; set; }

        /// <summary>
        /// If BioIdentifications are enabled for this subscription.
        /// Does not bypass the allowance of specific FaceTec ABIS databases.
        /// </summary>
        public bool? BioIdentificationsEnabled { get; set; }

        /// <summary>
        /// If bio manual validations are enabled for this subscription; unset falls back to the
        /// configured default.
        /// </summary>
        public bool? BioManualValidationsEnabled { get; set; }

        /// <summary>
        /// Whether to check for duplicate or Existing identities when a new Identification is enrolled
        /// </summary>
        public bool? EnrollmentIdentifyDuplicates { get; set; }

        /// <summary>
        /// Settings of how the biometric subject's video/image/etc should be presented on a page.
        /// </summary>
        [NotMapped]
        public BioSessionPageSettings BioSessionPageSettings { get; set; }
        /// <summary>
        /// Database-friendly representaiton of the BioSessionPageSettings property in JSON
        /// </summary>
        public string BioSessionPageSettingsJson
        {
            get
            {
                if (BioSessionPageSettings == null) return null;
                return JsonConvert.SerializeObject(BioSessionPageSettings);
            }
            set
            {
                BioSessionPageSettings = !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<BioSessionPageSettings>(value) : null;
            }
        }

        /// <summary>
        /// How many transactions of each type can be performed. By default there are no limits. 
        /// </summary>
        [NotMapped]
        public Dictionary<TransactionTypesV2, int> TransactionLimits { get; set; }
        /// <summary>
        /// Database-friendly representaiton of the TransactionLimits property in JSON
        /// </summary>
        public string TransactionLimitsJson
        {
            get
            {
                if (TransactionLimits == null) return null;
                // The keys are written as enum codes rather than enum names, so renaming an enum
                // member does not change the stored JSON. Two members sharing one code would make
                // ToDictionary throw.
                return JsonConvert.SerializeObject(
                    TransactionLimits.ToDictionary(p => p.Key.GetCode(), p => p.Value)
                );
            }
            set
            {
                // Each stored code is converted back to an enum through GetValue. An empty or null
                // column means no limits.
                TransactionLimits = !string.IsNullOrEmpty(value) ?
                JsonConvert.DeserializeObject<Dictionary<string, int>>(value)
                    .ToDictionary(p => p.Key.GetValue<TransactionTypesV2>(), p => p.Value)
                    : null;
            }
        }

        /// <summary>
        /// Settings of how the biometric session's geolocation should be evaluated.
        /// If not defined then the geolocation is stored and displayed but no match is carried out.
        /// </summary>
        [NotMapped]
        public BioSessionGeolocationSettings BioSessionGeolocationSettings { get; set; }
        /// <summary>
        /// Database-friendly representaiton of the BioSessionGeolocationSettings property in JSON
        /// </summary>
        public string BioSessionGeolocationSettingsJson
        {
            get
            {
                if (BioSessionGeolocationSettings == null) return null;
                return JsonConvert.SerializeObject(BioSessionGeolocationSettings);
            }
            set
            {
                BioSessionGeolocationSettings = !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<BioSessionGeolocationSettings>(value) : null;
            }
        }
    }
}
