/*
 * Entity contract returning a nullable notification language, optionally for a given rule user id.
 */
using System;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Entities.Contracts
{
    public interface IUserNotifiable
    {
        NotificationLanguage? GetNotificationLanguage(Guid? ruleUserId = null);
    }
}
