namespace Melsano.Signer.Api
{
    /// <summary>
    /// Entities an event or error refers to (members as the site uses them).
    /// </summary>
    public enum EntityTypes
    {
        User,
        Subscription,
        Invoice,
        Signer,
        SignRuleUser,
        Approver,
        ApproverRuleUser,
        LegalPerson,
        Receipt,
        Application,
        BillingPlan,
        Contact,
        Document,
        Attachment,
        TermsOfUseVersion,
        Folder,
        DocumentFlow,
        SignatureImage,
        SignatureInitialsImage,
        Certificate,
        SecurityContext,
        Template,
        SubscriptionContact,
        SignedDocument,
        Observer,
        Notification,
        FolderAccess,
        DocumentUser,
        SignRule,
        ApproverRule,
        Setting,
        Meeting,
        BlockedRecipient,
        NotificationProviderEntry,
        Invitation,
        Organization,
        SignedTermsOfUse
    }
}
