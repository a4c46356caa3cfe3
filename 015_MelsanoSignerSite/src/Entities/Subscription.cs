/*
 * Holds an organization's settings and billing state: identity, owner, billing plan and credits,
 * trial and block state, and optional feature toggles, plus its documents, templates, invoices and
 * contacts. Typed dates and enums are [NotMapped] views over stored Utc and Code columns,
 * converted both ways. Setting Name keeps NormalizedName in step, and FromQuery builds a partial
 * instance from a few query values.
 */
namespace Melsano.Signer.Site.Entities;

using Melsano.Signer.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using static Spa.Engine.EnumEncoding;

public class Subscription : EngineSubscription, ISubscription
{
    /// <summary>
    /// Backing field for Name, so every change passes through the setter that refreshes
    /// NormalizedName.
    /// </summary>
    private string name;

    [MaxLength(300)]
    public string Name
    {
        get { return name; }
        // A null name clears NormalizedName too, because DbNormalize is only called on non-null
        // values.
        set
        {
            name = value;
            NormalizedName = value?.DbNormalize();
        }
    }

    /// <summary>
    /// Private setter: within this class only the Name setter writes it, so the two stay in step.
    /// </summary>
    [MaxLength(300)]
    public string NormalizedName { get; private set; }

    [MaxLength(300)]
    public string Alias { get; set; }

    [MaxLength(50)]
    public string Identifier { get; set; }

    [NotMapped]
    public DateTimeOffset CreationDate { get; set; }

    /// <summary>
    /// Treats the stored DateTime as UTC: 14:00 +03:00 is saved as 11:00 and read back as 11:00
    /// +00:00.
    /// </summary>
    public DateTime CreationDateUtc
    {
        get { return CreationDate.UtcDateTime; }
        set { CreationDate = new DateTimeOffset(value, TimeSpan.Zero); }
    }

    [NotMapped]
    public DateTimeOffset UpdateDate { get; set; }

    public DateTime UpdateDateUtc
    {
        get { return UpdateDate.UtcDateTime; }
        set { UpdateDate = new DateTimeOffset(value, TimeSpan.Zero); }
    }

    [MaxLength(150)]
    public string WebhookSettingsJsonStorageId { get; set; }

    public List<Document> Documents { get; set; }

    public Guid? OwnerId { get; set; }

    public User Owner { get; set; }

    [NotMapped]
    public DateTimeOffset? TrialUntilDate { get; set; }

    /// <summary>
    /// A null column leaves TrialUntilDate null rather than a default date.
    /// </summary>
    public DateTime? TrialUntilDateUtc
    {
        get { return TrialUntilDate?.UtcDateTime; }
        set { TrialUntilDate = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }
    }

    public bool IsBillingDisabled { get; set; }

    public bool IsBlocked { get; set; }

    public bool HasOwnPlan { get; set; }

    [NotMapped]
    public BillingBlockModes? BillingBlockMode { get; set; }

    /// <summary>
    /// Code form of BillingBlockMode, at most eight characters; null means no block mode is set.
    /// </summary>
    [MaxLength(8)]
    public string BillingBlockModeCode
    {
        get { return BillingBlockMode.HasValue ? GetCode(BillingBlockMode.Value) : null; }
        set { BillingBlockMode = value != null ? GetValue<BillingBlockModes>(value) : null; }
    }

    public decimal? BillingLimit { get; set; }

    [MaxLength(200)]
    public string BillingNotifiedEmailsJsonStorageId { get; set; }

    [MaxLength(200)]
    public string BillingPriceTableJsonStorageId { get; set; }

    [MaxLength(200)]
    public string BillingInformationJsonStorageId { get; set; }

    public Guid? BillingPlanId { get; set; }

    public BillingPlan BillingPlan { get; set; }

    public decimal BillingCredits { get; set; }

    public Guid? PendingBillingPlanId { get; set; }

    public BillingPlan PendingBillingPlan { get; set; }

    public List<GatewayCustomer> GatewayCustomers { get; set; }

    public List<Invoice> Invoices { get; set; }

    /// <summary>
    /// These toggles are nullable, so an unset value is distinct from false.
    /// </summary>
    public bool? TimestamperEnabled { get; set; }

    public bool? RequireFolderOnDocumentCreation { get; set; }

    public bool? ElectronicSignatureEnabled { get; set; }

    public bool? CustomAuthenticationEnabled { get; set; }

    public bool? DatavalidEnabled { get; set; }

    /// <summary>
    /// Kept by the webhook repository whenever the organization's webhooks change, so the event
    /// path can skip the webhook query.
    /// </summary>
    public bool HasActiveWebhooks { get; set; }

    /// <summary>
    /// Organization value of the signer positioning toggle; null falls back to the configuration.
    /// </summary>
    public bool? SignerPositioningEnabled { get; set; }

    [NotMapped]
    public AutomaticSignaturePositioningModes? AutomaticSignaturePositioning { get; set; }

    [MaxLength(4)]
    public string AutomaticSignaturePositioningCode
    {
        get => AutomaticSignaturePositioning.HasValue ? GetCode(AutomaticSignaturePositioning.Value) : null;
        set => AutomaticSignaturePositioning = value != null ? GetValue<AutomaticSignaturePositioningModes>(value) : null;
    }

    public bool? CloudSignatureSessionEnabled { get; set; }

    public int? CloudSignatureSessionDurationMinutes { get; set; }

    public List<Template> Templates { get; set; }

    public List<SubscriptionContact> Contacts { get; set; }

    /// <summary>
    /// Returns null when id has no value, so a row without a subscription yields no object rather
    /// than an empty one. Only Id, Name (and through it NormalizedName) and OwnerId are filled;
    /// every other member keeps its default, so CreationDate is default(DateTimeOffset) and the
    /// lists are null.
    /// </summary>
    public static Subscription FromQuery (Guid? id, string name, Guid? ownerId)
    {
        if (!id.HasValue)
        {
            return null;
        }

        return new Subscription { Id = id.Value, Name = name, OwnerId = ownerId };
    }
}
