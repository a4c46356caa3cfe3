/*
 * Lets an entity report its notification language, optionally for one rule user; the nullable
 * return allows no language.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Entities.Contracts;

public interface IUserNotifiable
{
    NotificationLanguage? GetNotificationLanguage(Guid? ruleUserId = null);
}
