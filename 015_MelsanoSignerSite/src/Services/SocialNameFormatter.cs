using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Entities.Contracts;
using Microsoft.Extensions.Options;
using Melsano.Signer.Site.Classes.Dto;

namespace Melsano.Signer.Site.Services;

/// <summary>
/// Generates display name from user <see cref="SocialNameConfig"/> configuration.
/// </summary>
/// <remarks>
/// It uses the social name when related feature is enabled and when it is not blank, otherwise, uses the civil name.
/// </remarks>
public class SocialNameFormatter(IOptions<SocialNameConfig> config)
{
    /// <summary>
    /// True: feature is enabled globally, it will prefer social name. False: feature is disabled globally, it will use civil name only.
    /// </summary>
    public bool IsEnabled => config.Value.Enabled;

    /// <summary>
    /// Returns the Social Name of given user when the feature is enabled. Otherwise, returns null.
    /// </summary>
    public string? GetSocialName(User? user)
    {
        if (!IsEnabled)
            return null;

        return user?.SocialName;
    }

    /// <inheritdoc cref="GetSocialName(User?)"/>
    public string? GetSocialName(Agent? agent) => GetSocialName(agent as User);

    /// <summary>
    /// Returns the social name when available, otherwise the civil name.
    /// </summary>
    public string? GetDisplayName(User? user)
    {
        if (user is not null)
            return Format(user.Name, GetSocialName(user));

        return null;
    }

    /// <inheritdoc cref="GetDisplayName(User?)"/>
    public string? GetDisplayName(Agent? agent)
    {
        // An agent that is not a User gets its Name without any social-name lookup.
        if (agent is not User user) return agent?.Name;
        
        return GetDisplayName(user);
    }

    /// <remarks>
    /// <see cref="NotificationUserDto"/> has the same properties as <see cref="User"/>, but does not inherit from it,
    /// so it cannot be reused in the same method.
    /// </remarks>
    /// <inheritdoc cref="GetDisplayName(User?)"/>>
    public string? GetDisplayName(NotificationUserDto? recipient)
    {
        if (recipient is not { })
            return null;

        return GetDisplayName(recipient.Name, recipient.SocialName);
    }

    /// <summary>
    /// Directly uses given user choice when feature is enabled, otherwise returns civil name only.
    /// </summary>
    public string? GetDisplayName(string? civilName, string? socialName)
        => Format(civilName, IsEnabled ? socialName : null);

    /// <inheritdoc cref="GetDisplayName(User?)"/>>
    public string? GetDisplayName(SignerDto? signer)
    {
        if (signer is not {})
            return null;
        
        return Format(signer.SubjectName, GetSocialName(signer));
    }
    
    /// <remarks>
    /// Signer social name is not available to print users that are the same as signed, because they already have an user choice.
    /// </remarks>
    /// <inheritdoc cref="GetSocialName(User?)"/>
    public string? GetSocialName(SignerDto? signer)
    {
        if (signer is not {})
            return null;
        

        //signed signers also have social name snapshot
        var socialNameSnapshot = signer.Signed ? signer.EvidenceSocialName : (IsEnabled ? signer.SubjectSocialName : null);

        if (!string.IsNullOrWhiteSpace(socialNameSnapshot))
            return socialNameSnapshot;

        return null;
    }

    public string? GetDisplayName(EvidenceUserDataDto? evidence)
    {
        if (evidence is not null)
            return Format(evidence.Name, evidence.SocialName);
        
        return null;
    }
    public void TakeSnapshot(IActionUserNameSnapshot? target, User? user)
    {
        // When the feature is disabled, this stores null and replaces any earlier snapshot.
        if (target != null)
            target.ActionUserSocialName = GetSocialName(user);
    }

    public string? GetDisplayName(IActionUserNameSnapshot? snapshot, User? liveUser, bool actionCompleted)
    {
        // A stored snapshot wins even if the feature is disabled now. Once the action is completed
        // without a snapshot, only the civil name is shown.
        if (!string.IsNullOrWhiteSpace(snapshot?.ActionUserSocialName))
            return snapshot.ActionUserSocialName;

        if (!actionCompleted)
            return GetDisplayName(liveUser);

        return liveUser?.Name;
    }

    /// <summary>
    /// Returns whether given name equals the user's social name, which requires the feature to be enabled
    /// and the social name to be non-blank.
    /// </summary>
    public bool IsShownNameOf(User? user, string? name)
    {
        var pseudonym = GetSocialName(user);
        // A blank social name never matches, even when name is blank too.
        return !string.IsNullOrWhiteSpace(pseudonym) && name == pseudonym;
    }

    /// <summary>
    /// Returns social name if not empty, otherwise, returns civil name. (It does not use <see cref="IsEnabled"/>).
    /// </summary>
    public static string Format(string? civilName, string? socialName)
    {
        // A whitespace-only social name falls back to civilName, which may itself be null.
        if (!string.IsNullOrWhiteSpace(socialName))
            return socialName;
        
        return civilName;
    }
}
