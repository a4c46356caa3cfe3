/*
 * Resolves which identifier handler applies: the configured default, an explicit type, a user's
 * default identifier, or one inferred from a certificate. It also checks requested identifier
 * types against the scope configuration. Handlers are fetched from the service provider on every
 * call rather than cached, and when several match, the first in registration order wins. It also
 * builds user-matching expressions from each handler's normalized form of a search term.
 */
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.IdentifierHandlers
{
    public class IdentifierHandlerProvider
    {
        private readonly IServiceProvider serviceProvider;
        private readonly IdentifierScopeConfig identifierScopeConfig;
        /// <summary>
        /// Builds the API exceptions thrown for rejected requests.
        /// </summary>
        private readonly ExceptionBuilder exception;

        public IdentifierHandlerProvider(IServiceProvider serviceProvider,
                                            IOptions<IdentifierScopeConfig> identifierScopeConfigOptions,
                                            ExceptionBuilder exception)
        {
            this.serviceProvider = serviceProvider;
            this.identifierScopeConfig = identifierScopeConfigOptions.Value;
            this.exception = exception;
        }

        public bool IsTypeSupported(IdentifierTypes type)
        {
            return serviceProvider.GetServices<IIdentifierHandler>().Any(h => h.Type == type);
        }

        public void ValidateRequestedIdentifier(IdentifierTypes? type, string value)
        {
            // With no type given, a value is rejected only when multiple identifiers per user are
            // enabled, because its type cannot then be implied; otherwise the value passes
            // unchecked.
            if (type == null)
            {
                if (identifierScopeConfig.EnableMultipleIdentifiersPerUser
                    && !string.IsNullOrEmpty(value))
                {
                    throw exception.Api(ErrorCodes.RequestedIdentifierTypeIsRequired, null);
                }
                return;
            }

            // A type must be allowed by the scope configuration and also backed by a registered
            // handler.
            if (!identifierScopeConfig.GetAllowedIdentifierTypes().Contains(type.Value)
                || !IsTypeSupported(type.Value))
            {
                throw exception.Api(ErrorCodes.RequestedIdentifierTypeIsNotAllowed, new { type = type.Value });
            }

            var handler = GetHandlerOfType(type.Value);

            // Empty values skip validation, and the error carries the unmasked formatted value.
            if (!string.IsNullOrEmpty(value) && !handler.IsValid(value))
            {
                throw exception.Api(ErrorCodes.RequestedIdentifierIsNotValid, new { identifier = handler.Format(value, false) });
            }
        }

        public IIdentifierHandler GetHandler()
        {
            var defaultIdHandler = identifierScopeConfig.GetDefaultIdentifierType();

            // Throws ArgumentException when no registered handler matches the configured default
            // type.
            return serviceProvider.GetServices<IIdentifierHandler>().FirstOrDefault(h => h.Type == defaultIdHandler)
                ?? throw new ArgumentException($"identifier type {defaultIdHandler} is not valid");
        }

        public IIdentifierHandler InferFromCertificate(PKCertificate cert)
        {
            return GetHandlerOfType(InferTypeFromCertificate(cert));
        }

        public IdentifierTypes InferTypeFromCertificate(PKCertificate certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            var handlers = serviceProvider.GetServices<IIdentifierHandler>();

            // Handlers are asked in registration order and the first to claim the certificate
            // wins. So a certificate holding both a Paraguayan CI and a passport goes to whichever
            // of those two handlers was registered first. PassportHandler never claims a
            // certificate.
            foreach (var handler in handlers)
            {
                if (handler.CanHandleCertificate(certificate))
                {
                    return handler.Type;
                }
            }

            // When no handler claims the certificate, the default type is returned even if that
            // handler cannot read it.
            return identifierScopeConfig.GetDefaultIdentifierType();
        }

        /// <summary>
        /// Users whose searchable identifiers contain the term as each identifier type normalizes
        /// it (the default identifier only where the scope makes it searchable).
        /// </summary>
        public System.Linq.Expressions.Expression<Func<User, bool>> SearchableIdentifierMatcher(string term)
        {
            var values = normalizedValues(term);
            // The ?? keeps the raw term when the default handler's normalization yields null.
            var defaultValue = GetHandler().NormalizeIdentifier(term) ?? term;
            return Entities.Predicates.UserPredicates.SearchableIdentifierMatcher(defaultValue, identifierScopeConfig.IsDefaultIdentifierSearchable(), values);
        }

        /// <summary>
        /// The participant with the given e-mail whose default or non-searchable identifier is the
        /// given one, in any type's normalized form.
        /// </summary>
        public System.Linq.Expressions.Expression<Func<User, bool>> ParticipantIdentifierMatcher(string identifier, string emailAddress)
            => Entities.Predicates.UserPredicates.ExactNonSearchableIdentifierMatcher(emailAddress, true, normalizedValues(identifier));

        /// <summary>
        /// Whether the error code is the "identifier already being used" code of some identifier type.
        /// </summary>
        public bool IsIdentifierAlreadyBeingUsedCode(ErrorCodes code)
            => serviceProvider.GetServices<IIdentifierHandler>().Any(h => h.IdentifierAlreadyBeingUsedCode == code);

        /// <summary>
        /// Collects every handler's normalization plus the raw term, drops empties and removes
        /// duplicates, keeping the first occurrence. For example, " AB123 " yields "AB123" from
        /// PassportHandler, "ab123" from ParaguayPassportHandler and the untouched term from
        /// handlers that return it as is, each once.
        /// </summary>
        private List<string> normalizedValues(string term)
            => serviceProvider.GetServices<IIdentifierHandler>()
                .Select(h => h.NormalizeIdentifier(term))
                .Append(term)
                .Where(v => !string.IsNullOrEmpty(v))
                .Distinct()
                .ToList();

        public IIdentifierHandler GetHandlerFromDefaultIdentifier(User user)
        {
            return GetHandlerOfType(user.GetRequiredDefaultIdentifier().Type);
        }

        public IIdentifierHandler GetHandlerOfType(IdentifierTypes? type)
        {
            // A null type means the configured default; an unknown type throws ArgumentException,
            // as in GetHandler.
            if (type == null)
            {
                return GetHandler();
            }

            return serviceProvider.GetServices<IIdentifierHandler>().FirstOrDefault(h => h.Type == type)
                ?? throw new ArgumentException($"identifier type {type} is not valid");
        }
    }
}
