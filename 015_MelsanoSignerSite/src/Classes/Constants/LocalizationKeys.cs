/*
 * Constant keys for localized notification texts, split into subjects and messages. Because each
 * value comes from nameof, renaming a constant also changes the key looked up in the localizers'
 * resources.
 */
namespace Melsano.Signer.Site.Classes
{
    public static partial class Constants
    {
    /// <summary>
    /// Keys of the localized texts (custom localizers Subject and Message); each key is its own name.
    /// </summary>
    public static class LocalizationKeys
    {
        /// <summary>
        /// Keys for subjects: access requests, create batch outcomes, instance signature
        /// certificate states, pending actions and terms of use updates.
        /// </summary>
        public static class Subject
        {
            public const string AccessRequest = nameof(AccessRequest);
            public const string CreateBatchApproved = nameof(CreateBatchApproved);
            public const string CreateBatchDeleted = nameof(CreateBatchDeleted);
            public const string CreateBatchMoved = nameof(CreateBatchMoved);
            public const string CreateBatchRefused = nameof(CreateBatchRefused);
            public const string CreateBatchSigned = nameof(CreateBatchSigned);
            public const string InstanceSignatureCertificateChanged = nameof(InstanceSignatureCertificateChanged);
            public const string InstanceSignatureCertificateExpired = nameof(InstanceSignatureCertificateExpired);
            public const string InstanceSignatureCertificateExpiring = nameof(InstanceSignatureCertificateExpiring);
            public const string InstanceSignatureCertificateUnusable = nameof(InstanceSignatureCertificateUnusable);
            public const string PendingAction = nameof(PendingAction);
            /// <summary>
            /// The Mobile keys are separate entries, so mobile subjects need their own
            /// translations.
            /// </summary>
            public const string PendingActionMobile = nameof(PendingActionMobile);
            public const string PendingApprovalMobile = nameof(PendingApprovalMobile);
            public const string PendingSignatureMobile = nameof(PendingSignatureMobile);
            public const string TermsOfUseUpdatedAdmin = nameof(TermsOfUseUpdatedAdmin);
            public const string UpdateTermsOfUse = nameof(UpdateTermsOfUse);
        }

        /// <summary>
        /// Keys for message bodies; only these mobile texts are listed here.
        /// </summary>
        public static class Message
        {
            public const string PendingActionIntroPluralMobile = nameof(PendingActionIntroPluralMobile);
            public const string PendingApprovalTextMobile = nameof(PendingApprovalTextMobile);
            public const string PendingSignatureTextMobile = nameof(PendingSignatureTextMobile);
        }
    }
}
}
