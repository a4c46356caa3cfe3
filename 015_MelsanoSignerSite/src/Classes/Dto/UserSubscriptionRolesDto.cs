/*
 * Carries one user's name, contact and identification details together with the roles that user
 * holds in a single subscription, so a user in several subscriptions gives one instance per pair.
 * The Identifiers collection sits beside the single Identifier string.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// A user with its roles in one organization (users report).
/// </summary>
public class UserSubscriptionRolesDto : IUserDto
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string SocialName { get; set; }
    public string Identifier { get; set; }
    public IEnumerable<Identifier> Identifiers { get; set; }
    public string EmailAddress { get; set; }
    public string Phone { get; set; }
    public Guid SubscriptionId { get; set; }
    public string SubscriptionName { get; set; }
    public IEnumerable<Roles> Roles { get; set; }
}
