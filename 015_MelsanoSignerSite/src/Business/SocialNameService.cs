/*
 * Reads and updates a user's social name behind a configuration switch. Each operation other than
 * IsEnabled and Normalize first calls requireEnabled, which throws ForbiddenException when the
 * feature is off. An update normalizes the requested value and records a UserUpdate entity event
 * and saves the context only when the stored value actually changes.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business;

public class SocialNameService
{
    private BusinessService business;
    private readonly UserRepository userRepository;
    private readonly AppDbContext dbContext;
    private readonly IOptions<SocialNameConfig> config;

    public SocialNameService(BusinessService business, UserRepository userRepository, AppDbContext dbContext, IOptions<SocialNameConfig> config)
    {
        this.business = business;
        this.userRepository = userRepository;
        this.dbContext = dbContext;
        this.config = config;
    }

    public bool IsEnabled => config.Value.Enabled;

    public async Task<UserSocialNameModel> GetAsync(Guid userId)
    {
        requireEnabled();
        var user = await userRepository.SelectByIdRequiredAsync(userId);
        return new UserSocialNameModel
        {
            SocialName = user.SocialName
        };
    }

    public async Task<List<UserSocialNameItemModel>> ListAsync(List<Guid> userIds)
    {
        requireEnabled();
        // A null or empty list returns an empty result without touching the repository.
        if (userIds == null || userIds.Count == 0)
        {
            return new List<UserSocialNameItemModel>();
        }

        // Duplicate ids are removed first, so each user is requested once.
        return await userRepository.SelectSocialNamesAsync(userIds.Distinct().ToList());
    }

    public async Task<UserSocialNameModel> UpdateAsync(Guid userId, UserSocialNameModel request)
    {
        requireEnabled();

        var user = await userRepository.SelectByIdRequiredAsync(userId);
        var normalized = Normalize(request?.SocialName, user.Name);
        // The comparison is ordinal, so a change in letter case alone counts as a change; with no
        // change, no event is recorded and nothing is saved.
        if (!string.Equals(user.SocialName, normalized, StringComparison.Ordinal))
        {
            // The old value is captured before it is overwritten, and null appears as empty in the
            // event text.
            var previous = user.SocialName ?? string.Empty;
            user.SocialName = normalized;
            business.AddEntityEvent(EventTypes.UserUpdate, EntityTypes.User, user.Id, SubscriptionSpecifier.Root,
                $"Modified user data: SocialName: {previous} to {normalized ?? string.Empty}");
            await dbContext.SaveChangesAsync();
        }

        return new UserSocialNameModel
        {
            SocialName = user.SocialName
        };
    }

    /// <summary>
    /// Example: ("  Xy ", "Ab") yields "Xy"; (" ab ", "AB") yields null because the trimmed values
    /// match ignoring case; null or whitespace-only input also yields null.
    /// </summary>
    public static string Normalize(string socialName, string civilName)
    {
        var trimmed = socialName?.Trim();
        if (string.IsNullOrEmpty(trimmed)
            || string.Equals(trimmed, civilName?.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        return trimmed;
    }

    private void requireEnabled()
    {
        if (!IsEnabled)
        {
            throw new ForbiddenException();
        }
    }
}
