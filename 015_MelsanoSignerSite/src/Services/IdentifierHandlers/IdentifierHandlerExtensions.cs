/*
 * Helpers built on the handler contract that display a user's identifier and compare identifiers
 * in their normalized form.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services.IdentifierHandlers
{
    public static class IdentifierHandlerExtensions
    {
        /// <summary>
        /// Returns the formatted identifier of the handler's type with true, or the user's e-mail
        /// with false when the user has no identifier of that type, so callers can tell which one
        /// they got.
        /// </summary>
        public static (string, bool) IdentifierOrEmail(this IIdentifierHandler handler, User user, bool allowMasking = false)
        {
            bool hasIdentifier = user.TryGetIdentifierOfType(handler.Type, out var identifier);

            if (!hasIdentifier)
                return (user.EmailAddress, false);

            return (handler.Format(identifier.Value, allowMasking), true);
        }

        public static string GetIdentifierLabel(this IIdentifierHandler handler, User user, IdentifierScopeConfig identifierScopeConfig)
        {
            // The identifier is always unmasked here.
            var (identifier, hasIdentifier) = handler.IdentifierOrEmail(user);

            if (!identifierScopeConfig.EnableMultipleIdentifiersPerUser)
            {
                return identifier;
            }

            // The alias is appended only when multiple identifiers per user are enabled and an
            // identifier was found. For example, a cédula shows as the formatted value followed by
            // " (CI)", while an e-mail fallback never gets a suffix.
            if (hasIdentifier)
            {
                return $"{identifier} ({handler.Alias})";
            }

            return identifier;
        }

        public static bool AreEqualNormalized(this IIdentifierHandler handler, string id1, string id2)
        {
            // Both sides go through the same handler's normalization, so the result depends on the
            // type: it is case-insensitive for ParaguayPassportHandler and exact for
            // EcuadorIdHandler.
            return handler.NormalizeIdentifier(id1) == handler.NormalizeIdentifier(id2);
        }
    }
}
