/*
 * Describes one signing step of a flow: which users sign, how many signatures are needed, and what
 * certificate, company or authentication signers must present. Enum requirements live in
 * [NotMapped] properties, and their Code or Flags companions convert them to and from the stored
 * string and integer columns. Most per-user lookups match SignRuleUser.UserId, while
 * GetNotificationLanguage matches the rule user's own Id.
 */
namespace Melsano.Signer.Site.Entities;

using Melsano.Signer.Api;
using Melsano.Spa.Engine;
using Melsano.Signer.Site.Entities.Contracts;
using Melsano.Spa.Api;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using static Spa.Engine.EnumEncoding;

public class SignRule : FlowAction, IUserNotifiable
{
    public string RuleName { get; set; }

    public int NumberRequiredSignatures { get; set; }

    public List<SignRuleUser> SignRuleUsers { get; set; }

    /// <summary>
    /// OBSOLETE as of 2023-05-04. Flow action specific notarization removed.
    /// </summary>
    [Obsolete("Flow action specific notarization deprecated as of 2023-05-04", error: true)]
    public bool ShouldNotarize { get; set; }

    [MaxLength(50)]
    public string RequiredCompanyIdentifier { get; set; }

    [NotMapped]
    public CertificateHolderTypes? RequiredCertificateHolderType { get; set; }

    [MaxLength(4)]
    public string RequiredCertificateHolderTypeCode
    {
        get { return RequiredCertificateHolderType is null ? null : GetCode(RequiredCertificateHolderType.Value); }
        // A null or empty code clears the requirement, and the getter gives null while nothing is
        // required, so "no requirement" round-trips as null.
        set { RequiredCertificateHolderType = string.IsNullOrEmpty(value) ? null : GetValue<CertificateHolderTypes>(value); }
    }

    [NotMapped]
    public CertificateTypes? RequiredCertificateType { get; set; }

    [MaxLength(3)]
    public string RequiredCertificateTypeCode
    {
        get { return RequiredCertificateType is null ? null : GetCode(RequiredCertificateType.Value); }
        set { RequiredCertificateType = string.IsNullOrEmpty(value) ? null : GetValue<CertificateTypes>(value); }
    }

    [NotMapped]
    public IEnumerable<AuthenticationTypes> RequiredAuthenticationToSignElectronically { get; set; } = new List<AuthenticationTypes>();

    /// <summary>
    /// The list starts empty until the flags column is loaded or it is assigned.
    /// </summary>
    [NotMapped]
    public bool AllowElectronicSignature => RequiredAuthenticationToSignElectronically.Count() > 0;

    /// <summary>
    /// The authentication list is stored as one integer via ToFlags and rebuilt with ToList when
    /// the column is set; assigning the list directly changes what this returns next.
    /// </summary>
    public int RequiredAuthenticationToSignElectronicallyFlags
    {
        get { return RequiredAuthenticationToSignElectronically.ToFlags(); }
        set { RequiredAuthenticationToSignElectronically = value.ToList<AuthenticationTypes>(); }
    }

    public bool AllowRuleFlowToContinueIfRefused { get; set; }

    public bool AllowTelrivikSignature { get; set; }

    /// <summary>
    /// The rule's own NotificationLanguage wins; otherwise the language of the user behind the rule
    /// user whose SignRuleUser Id equals ruleUserId. A null ruleUserId, no match or unloaded
    /// SignRuleUsers gives null; a matching rule user needs its User loaded.
    /// </summary>
    public NotificationLanguage? GetNotificationLanguage(Guid? ruleUserId = null)
    {
        if (NotificationLanguage is not null)
        {
            return NotificationLanguage;
        }

        return SignRuleUsers?.FirstOrDefault(ruleUser => ruleUser.Id == ruleUserId)?.User.NotificationLanguage;
    }

    /// <summary>
    /// Null when SignRuleUsers is not loaded; duplicate rule users give duplicate entries.
    /// </summary>
    public override List<User> GetUsers()
    {
        return SignRuleUsers?.Select(sru => sru.User).ToList();
    }

    /// <summary>
    /// Unlike the other lookups, this throws when SignRuleUsers is not loaded; if a user appears
    /// twice, the first row wins.
    /// </summary>
    public SignRuleUser GetRuleUser(User user)
    {
        return SignRuleUsers.FirstOrDefault(u => u.UserId == user.Id);
    }

    /// <summary>
    /// The flag of the user's own rule user (false when the user is none of the rule's users).
    /// </summary>
    public override bool IsIdentifierNotInformedForUser(User user)
        => SignRuleUsers?.FirstOrDefault(u => u.UserId == user.Id)?.IdentifierNotInformed ?? false;

    /// <summary>
    /// Null when the user has no rule user or no identifier type.
    /// </summary>
    public override IdentifierTypes? GetIdentifierTypeForUser(User user)
    {
        return GetRuleUser(user)?.IdentifierType;
    }

    public SignRule() { }
}
