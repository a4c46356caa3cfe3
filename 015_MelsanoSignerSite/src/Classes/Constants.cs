using System;

namespace Melsano.Signer.Site.Classes
{
    /// <summary>
    /// Constants of the site: the keys of the Settings table, MIME types, authentication code limits.
    /// </summary>
    public static partial class Constants
    {
        /// <summary>
        /// Organization id of the "shared with me" pseudo-organization (documents of other
        /// organizations shared with the user).
        /// </summary>
        public static readonly Guid SharedWithMeOrganizationId = Guid.Empty;

        /// <summary>
        /// CSV delimiters accepted, the first one is used when writing.
        /// </summary>
        public static readonly char[] CsvDelimiters = [';', ','];

        /// <summary>
        /// The theme the site shows when none is configured (the engine's fallback: no name, its primary and accent colours).
        /// </summary>
        public static readonly Melsano.Spa.Engine.Configuration.Theme DefaultTheme = new(string.Empty, "203458", "e94e24");

        public static class MimeTypes
        {
            public static readonly string[] Xml = ["application/xml", "text/xml"];
        }

        public static class AuthenticationCode
        {
            public const int TokenMinValue = 100000;
            public const int TokenMaxValue = 1000000;

            /// <summary>
            /// Placeholder of the code in the SMS message; the SMS content is "code|message". It is the SMS token
            /// senders' mask, a 9 for each digit of the code (SmsSenderUtil.ExtractTemplateDetails).
            /// </summary>
            public const string TokenPlaceholder = "{999999}";
        }

        /// <summary>
        /// Keys of the Settings table (instance, organization or user rows).
        /// </summary>
        public static class Settings
        {
            public static readonly SettingKey<bool> RequireAcceptTermsOfUse = new(nameof(RequireAcceptTermsOfUse), false);
            public static readonly SettingKey<bool> VisualRepresentationShowIssuer = new(nameof(VisualRepresentationShowIssuer), true);
            public static readonly SettingKey<bool> VisualRepresentationShowSigningDate = new(nameof(VisualRepresentationShowSigningDate), true);
            public static readonly SettingKey<bool> VisualRepresentationShowCompanyInformation = new(nameof(VisualRepresentationShowCompanyInformation), true);
            public static readonly SettingKey<bool> VisualRepresentationOmitCompanyOwnerInformation = new(nameof(VisualRepresentationOmitCompanyOwnerInformation), false);
            public static readonly SettingKey<bool> VisualRepresentationShowTitle = new(nameof(VisualRepresentationShowTitle), true);
            public static readonly SettingKey<bool> VisualRepresentationShowSignerIdentifier = new(nameof(VisualRepresentationShowSignerIdentifier), true);
            public static readonly SettingKey<bool> SynchronizeIdentifiersEnabled = new(nameof(SynchronizeIdentifiersEnabled), false);
            public static readonly SettingKey<bool> DocumentUserDenormalizationCompleted = new(nameof(DocumentUserDenormalizationCompleted), false);

            public static readonly SettingKey<string> DefaultSignatureImageId = new(nameof(DefaultSignatureImageId));
            public static readonly SettingKey<string> ElectronicSignatureMode = new(nameof(ElectronicSignatureMode));
            public static readonly SettingKey<string> InstanceSignatureCertificateEntryId = new(nameof(InstanceSignatureCertificateEntryId));
            public static readonly SettingKey<string> InstanceSignatureCertificateNotifiedExpirationMilestone = new(nameof(InstanceSignatureCertificateNotifiedExpirationMilestone));
            public static readonly SettingKey<string> InstanceSignatureCertificateNotificationRecipients = new(nameof(InstanceSignatureCertificateNotificationRecipients));

            public static readonly SettingKey<string> BillingWebhookSettingsJsonStorageId = new(nameof(BillingWebhookSettingsJsonStorageId));
            public static readonly SettingKey<string> MailSettingsJsonStorageId = new(nameof(MailSettingsJsonStorageId));
            public static readonly SettingKey<string> OrganizationGeneralSettingsJsonStorageId = new(nameof(OrganizationGeneralSettingsJsonStorageId));
            public static readonly SettingKey<string> OrganizationTagsSettingsJsonStorageId = new(nameof(OrganizationTagsSettingsJsonStorageId));
            public static readonly SettingKey<string> PrinterFriendlySettingsJsonStorageId = new(nameof(PrinterFriendlySettingsJsonStorageId));
            public static readonly SettingKey<string> ReminderSettingsJsonStorageId = new(nameof(ReminderSettingsJsonStorageId));
            public static readonly SettingKey<string> SignatureImageSettingsJsonStorageId = new(nameof(SignatureImageSettingsJsonStorageId));
            public static readonly SettingKey<string> ValidationStampSettingsJsonStorageId = new(nameof(ValidationStampSettingsJsonStorageId));

            public static readonly SettingKey<bool?> PaymentGatewayEnabled = new(nameof(PaymentGatewayEnabled));
            public static readonly SettingKey<string> IuguAccountId = new(nameof(IuguAccountId));
            public static readonly SettingKey<string> IuguApiToken = new(nameof(IuguApiToken));
            public static readonly SettingKey<string> IuguWebhooksAuthKey = new(nameof(IuguWebhooksAuthKey));
            public static readonly SettingKey<bool?> IuguTestMode = new(nameof(IuguTestMode));
        }
    }
}
