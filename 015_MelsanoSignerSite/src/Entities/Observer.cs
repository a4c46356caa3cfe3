/*
 * Ties a user to a document as an observer with an optional email and notification language,
 * stored as an enum code and resolved with the user's language as fallback.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Spa.Engine;
using Melsano.Signer.Site.Entities.Contracts;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Entities;

public class Observer : IUserNotifiable
{
    public Guid Id { get; set; }
    [MaxLength(200)]
    public string EmailAddress { get; set; }

    public Guid DocumentId { get; set; }
    public Document Document { get; set; }

    public Guid UserId { get; set; }
    public User User { get; set; }

    [NotMapped]
    public NotificationLanguage? NotificationLanguage { get; set; }
    [MaxLength(3)]
    public string NotificationLanguageCode
    {
        get => NotificationLanguage.HasValue ? EnumEncoding.GetCode(NotificationLanguage.Value) : null;
        // A null or empty stored code clears the language.
        set => NotificationLanguage = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<NotificationLanguage>(value);
    }
    /// <summary>
    /// Returns the observer's own language, else the user's; ruleUserId is not read, and the result
    /// is null when neither language is set or User is null.
    /// </summary>
    public NotificationLanguage? GetNotificationLanguage(Guid? ruleUserId = null)
    {
        return NotificationLanguage ?? User?.NotificationLanguage;
    }
}
