using Melsano.Abstractions;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Authorization;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.IssueProcedure;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Melsano.Commons.SmsSender;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.Business;


partial class BusinessService
{
    public async Task<(Order, IssueSession)> StartIssueProcedureAsync(string secret, bool bypassConfirmation = false)
    {
        Order order = await EntitiesRepository.GetOrderBySecretAsync(secret, true);
        if (order == null) {
            // Only a digest of the secret goes into the error text, so a failed lookup can be
            // traced without exposing the secret itself.
            throw new ApiException(ErrorCodes.NotFound, $"No order was found with the given secret (MD5 of given secret: {Util.ComputeContentDigest(Encoding.ASCII.GetBytes(secret))})");
        }
        if (order.IsDeleted) {
            throw new ApiException(ErrorCodes.AlreadyDeleted, $"The order {order.Id} has been deleted");
        }
        if (order.Kind != CertificateKinds.SubjectIdentity) {
            throw new ApiException(ErrorCodes.InvalidOperationForKind, $"The order {order.Id} is not for a public key certificate");
        }
        if(order.IsLocked) {
            throw new ApiException(ErrorCodes.OrderLocked, $"The order {order.Id} is locked");
        }
        // This also rejects orders that already have a certificate, so a fulfilled order cannot
        // start a new session.
        ensureOrderNotIssuedNorLocked(order);

        PKTemplate pkTemplate = null;
        if (order.TemplateId.HasValue) {
            pkTemplate = await EntitiesRepository.GetRequiredPKTemplateAsync(order.TemplateId.Value);
        }

        // Without a template the session falls back to 2048-bit keys, no media constraints and no
        // agreement signature.
        var session = new IssueSession {
            OrderId = order.Id,
            KeySize = pkTemplate?.DefaultKeySize ?? Constants.SuggestedDefaultKeySize,
            KeyMediaConstraints = pkTemplate?.KeyMediaConstraints,
            AgreementSignatureRequired = pkTemplate?.RequireAgreementSignature ?? false,
        };

        if (this.ampliaConfig.Value.IssueProcedureConfirmationEnabled && !bypassConfirmation) {
            session.ConfirmationMode = IssueProcedureConfirmationModes.Smart;
            session.ConfirmAttemptsRemaining = Constants.ConfirmAttemptPerProcedureLimit;
            using var rng = RandomNumberGenerator.Create();
            // The upper bound of Next is exclusive, so codes span 100000 to 999999 and always have
            // exactly six digits.
            session.ConfirmCode = new Pki.SecureRandom(rng).Next(Constants.ConfirmCodeLowerBound, Constants.ConfirmCodeUpperBound);  // only 6 digits
        }

        // Calculate the order limit: 1) perform the confirmation, 2) 3 total certificates, 3) attempt to issue mobile additionally
        // This audit counter is not related to the confirmation counter: a confirmation conclusion (correct or not) restarts the confirmation counter,
        // while performing an issue call does not. Thus, the issue counter can reach this limit, but the confirmation counter can't.
        var orderCounterLimit = Constants.IssueAttemptLimit;
        if(session.KeyMediaConstraints?.HasFlag(KeyMediaFlags.Mobile) is true) {
            // HasFlag with a combined mask is true only when both PC and CryptoDevice are set, so
            // the limit rises to 5 only for templates that allow Mobile, PC and CryptoDevice
            // together.
            if(session.KeyMediaConstraints?.HasFlag(KeyMediaFlags.PC | KeyMediaFlags.CryptoDevice) is true) {
                orderCounterLimit += 2; // only if there are multiple media available, we give this grace request
            }
        }

        // The counter is incremented before the check. With a limit of 3, the fourth session start
        // locks the order and throws.
        await checkAndSaveOrderCounterAsync(order, ++order.IssueAttempts, orderCounterLimit);

        extendIssueSessionExpiration(session);
        return (order, session);
    }

    /// <summary>
    /// Each call sends a new SMS with the same code and uses up one of the session's confirmation
    /// attempts.
    /// </summary>
    public async Task StartIssueProcedureConfirmationAsync(IssueSession session, string appHashCode, int smsAttemptNumber)
    {
        Order order = await startIssueSessionStepAsync(session);
        if (session.ConfirmationMode is null) {
            throw new ApiException(ErrorCodes.BadInput, "This issue session does not have a confirmation step");
        }
        // Each session gets 2 sends. After that a new session, and so a new code, is needed.
        if (session.ConfirmAttemptsRemaining == 0) {
            throw new ApiException(ErrorCodes.IssueProcedureConfirmationNoAttemptsRemainingLeft, "No more confirmation attempts can be performed on this issue session. Please start a new issue session.");
        }

        session.ConfirmAttemptsRemaining--;

        // This order-wide count persists across sessions. The seventh send on an order locks it
        // and throws, whatever each session has left.
        await checkAndSaveOrderCounterAsync(order, ++order.ConfirmAttempts, 6);
        string smsTemplate = smsFormatter.FormatVerificationCodeTemplate(appHashCode);
        await notificationService.SendSmsTokenAsync(
            new SmsTokenMessage(order.PhoneNumber, session.ConfirmCode, smsTemplate, "amplia_verification_code"),
            smsAttemptNumber);
        extendIssueSessionExpiration(session);
    }

    //Returns whether locked
    public async Task<(bool success, bool locked)> CompleteIssueProcedureConfirmationAsync(IssueSession session, string code)
    {
        Order order = await startIssueSessionStepAsync(session);
        if (session.ConfirmationMode is null) {
            throw new ApiException(ErrorCodes.BadInput, "This issue session does not have a confirmation step");
        }

        var locked = false;
        bool success;
        // Non-numeric input is treated as a wrong code and counts as a failure.
        if (int.TryParse(code, out var codeInt) && codeInt == session.ConfirmCode) {
            success = true;
            session.IsConfirmed = true;
            //The ConfirmAttempts check is done in another method
        } else {
            success = false;
            // Failures are counted per order. The third wrong code locks the order, because 3 is
            // greater than the limit of 2.
            await checkAndSaveOrderCounterAsync(order, ++order.ConfirmFailures, Constants.ConfirmFailureLimit, false);
            locked = order.IsLocked;
        }
        extendIssueSessionExpiration(session);
        return (success, locked);
    }

    public async Task<(Certificate, Pki.Certificate)> CompleteIssueProcedureAsync(IssueSession session, string csr, KeyMedia? keyMedia)
    {
        Order order = await startIssueSessionStepAsync(session, true);
        // Templates that require an agreement must go through GenerateToSignAgreementAsync and
        // SubmitSignedAgreementAsync instead.
        if (session.AgreementSignatureRequired) {
            throw new ApiException(ErrorCodes.IssueSessionAgreementRequired, "This procedure requires that the certificate agreement be digitally signed");
        }

        var (newCert, cert) = await IssueCertificateAsync(order, csr, keyMedia);

        return (newCert, cert);
    }

    public async Task<ToSignDocumentModel> GenerateToSignAgreementAsync(IssueSession session, string csr, KeyMedia? keyMedia)
    {
        Order order = await startIssueSessionStepAsync(session, true);

        var (docSigSession, toSign) = await StartAgreementSignatureAsync(order, csr, keyMedia);

        // The CSR and key media are kept in the session so that the signed-agreement step can
        // issue without receiving them again.
        session.Csr = csr;
        session.KeyMedia = keyMedia;
        session.AgreementSignatureSession = docSigSession;

        extendIssueSessionExpiration(session);

        return toSign;
    }

    public async Task<(Certificate, Pki.Certificate)> SubmitSignedAgreementAsync(IssueSession session, byte[] signature)
    {
        Order order = await startIssueSessionStepAsync(session, true);
        // The agreement must be generated in this session first, since the issue call reuses its
        // signature session, CSR and key media.
        if(session.AgreementSignatureSession is null) {
            throw new ApiException(ErrorCodes.IssueSessionAgreementNotGenerated, "The certificate agreement has not yet been generated");
        }

        var (newCert, cert) = await IssueCertificateAsync(order, session.Csr, session.KeyMedia, null, session.AgreementSignatureSession, signature);

        return (newCert, cert);
    }

    public async Task SendIssueSmsAsync(IssueSession session, int smsAttemptNumber)
    {
        // This step is allowed only before confirmation, like sending the code.
        Order order = await startIssueSessionStepAsync(session);

        string notificationContent = smsFormatter.FormatIssueLink(order.Secret);
        await notificationService.SendSmsMessageAsync(
            new SmsMessage(order.PhoneNumber, notificationContent),
            smsAttemptNumber);
    }

    // ----------


    private async Task<Order> startIssueSessionStepAsync(IssueSession session, bool postConfirmation = false)
    {
        // Expiry is checked first. Every successful step pushes ExpiresOn forward, so only idle
        // sessions expire.
        if (timeProvider.Now > session.ExpiresOn) {
            throw new ApiException(ErrorCodes.IssueProcedureSessionExpired, $"This issue session expired on {session.ExpiresOn}");
        }
        if (postConfirmation) {
            if (session.ConfirmationMode is not null && !session.IsConfirmed) {
                throw new ApiException(ErrorCodes.IssueProcedureConfirmationNotConfirmed, "The confirmation was not performed");
            }
        } else {
            if (session.IsConfirmed) {
                throw new ApiException(ErrorCodes.IssueProcedureConfirmationAlreadyPerformed, "The confirmation was already performed");
            }
        }

        // The order is read again on every step, so a lock or issuance recorded by another session
        // takes effect here.
        Order order = await EntitiesRepository.GetRequiredOrderAsync(session.OrderId, false);
        ensureOrderNotIssuedNorLocked(order);
        return order;
    }

    private void ensureOrderNotIssuedNorLocked(Order order)
    {
        // Any linked certificate marks the order as fulfilled, and it is rejected even if it is
        // not locked.
        if (order.CertificateId != null) {
            throw new ApiException(ErrorCodes.OrderAlreadyIssued, $"The order {order.Id} ({order.Alias}) has already been fulfilled");
        }
        if (order.IsLocked) {
            throw new ApiException(ErrorCodes.OrderLocked, $"The order {order.Id} ({order.Alias}) is locked");
        }
    }

    private void extendIssueSessionExpiration(IssueSession session)
    {
        session.ExpiresOn = timeProvider.Now + Constants.IssueProcedureKeepAlive;
    }

    /// <summary>
    /// The counter is compared after incrementing, so the order locks on the first value above the
    /// limit, not at it.
    /// </summary>
    private async Task checkAndSaveOrderCounterAsync(Order order, int incrementedCounter, int limit, bool throwOnLock = true)
    {
        if (incrementedCounter > limit) {
            order.IsLocked = true;
        }
        // Changes are saved before throwing, so both the incremented counter and the lock are
        // stored even though the caller gets an error.
        await EntitiesRepository.SaveChangesAsync();
        // This also throws when the order was already locked and the counter stayed within the
        // limit.
        if (order.IsLocked && throwOnLock) {
            throw new ApiException(ErrorCodes.OrderLocked, $"The order {order.Id} ({order.Alias}) has been locked");
        }
    }

    public async Task<PaginatedSearchResponse<OrderSummary>> GetOrdersAsync(PaginatedSearchParams searchParams)
    {
        var query = from o in EntitiesRepository.Orders select o;
        // Without a request subscription, orders from all subscriptions are listed.
        if (RequestSubscription != null) {
            EnsureNormalSubscriptionSpecified();
            query = query.Where(o => o.SubscriptionId == RequestSubscription.Value.NormalSubscriptionId);
        }
        query = query.WithSearchTerm(searchParams.Q);
        query = Spa.Engine.Entities.TextSearch.OrderBy(query, a => a.DateCreatedUtc, searchParams.Order);

        // Get count before limiting
        int count = await query.CountAsync();

        List<Order> orders = await query.Skip(searchParams.Offset).Take(searchParams.Limit).ToListAsync();
        var summaries = from i in orders select ModelConverter.ToSummary(i);
        return new PaginatedSearchResponse<OrderSummary>(summaries, count);
    }

    public async Task<PaginatedSearchResponse<OrderSummary>> GetOrdersPendingForUserAsync(
        string subject, bool excludeLocked, KeyMedia? keyMediaFilter, PaginatedSearchParams searchParams)
    {
        var query = from o in EntitiesRepository.Orders select o;
        if(RequestSubscription != null) {
            EnsureNormalSubscriptionSpecified();
            query = query.Where(o => o.SubscriptionId == RequestSubscription.Value.NormalSubscriptionId);
        }

        // Pending means no certificate has been issued yet, whatever the lock state, unless
        // excludeLocked is set.
        query = query.Where(o => o.CertificateId == null); // Pending orders don't have an emitted certificate associated to them
        // Orders are matched to the user by phone number, so the subject is expected to be a phone
        // number in the stored format.
        query = query.Where(o => o.PhoneNumber == subject);

        if(excludeLocked) {
            query = query.Where(o => !o.IsLocked);
        }

        // A null filter leaves the query unchanged. Orders that allow several media match each one
        // they allow.
        query = keyMediaFilter switch {
            KeyMedia.PC => query.Where(o => o.KeyMedia.HasFlag(KeyMediaFlags.PC)),
            KeyMedia.CryptoDevice => query.Where(o => o.KeyMedia.HasFlag(KeyMediaFlags.CryptoDevice)),
            KeyMedia.Mobile => query.Where(o => o.KeyMedia.HasFlag(KeyMediaFlags.Mobile)),
            _ => query
        };

        bool excludeByOrderExpiration = SubscriptionCache.Get(RequestSubscription.Value.NormalSubscriptionId).ExcludeExpiredOrders;
        if (excludeByOrderExpiration) {
            var refDate = timeProvider.Now;
            // Orders with no secret expiry never drop out. One whose expiry equals the current
            // time is still included.
            query = query.Where(o => o.SecretExpiresOn==null || refDate <= o.SecretExpiresOn);
        }

        // Get count before limiting
        int count = await query.CountAsync();

        List<Order> orders = await query.Skip(searchParams.Offset).Take(searchParams.Limit).ToListAsync();
        var summaries = from i in orders select ModelConverter.ToSummary(i);
        return new PaginatedSearchResponse<OrderSummary>(summaries, count);
    }

    public async Task<Order> CreateOrderAsync(CreateOrderRequest request)
    {
        EnsureNormalSubscriptionSpecified();
        // This API creates orders only for the agent's default CA and cannot name another one.
        if (Agent.DefaultCAId is null) {
            throw new ApiException(ErrorCodes.AgentHasNoDefaultCA, "The agent has no default CA configured. Either configure a default CA or use a newer version of this API which allows the specification of the CA.");
        }
        // Orders from this endpoint always use the PKI Brazil P10 format. The first template of
        // that format in the subscription is used.
        var format = CertificateFormats.PkiBrazilP10;
        var formatCode = Spa.Engine.EnumEncoding.GetCode(format);
        var template = await EntitiesRepository.Templates
                .Where(t => t.SubscriptionId == RequestSubscription.Value.NormalSubscriptionId && t.FormatCode == formatCode).FirstOrDefaultAsync();
        if (template is null) {
            throw new ApiException(ErrorCodes.NoTemplateFound, $"No template was found on subscription {RequestSubscription.Value.NormalSubscriptionId} with format {format}");
        }

        var parameters = new PkiBrazilCertificateParameters {
            Name = request.Name,
            EmailAddress = request.EmailAddress,
            Cnpj = request.PkiBrazil?.Cnpj,
            CompanyName = request.PkiBrazil?.CompanyName,
            Cpf = request.PkiBrazil?.Cpf,
            OabNumero = request.PkiBrazil?.OabNumero,
            OabUF = request.PkiBrazil?.OabUF,
            RGNumero = request.PkiBrazil?.RGNumero,
            RGEmissor = request.PkiBrazil?.RGEmissor,
            RGEmissorUF = request.PkiBrazil?.RGEmissorUF,
        };
        // The birth date is parsed only when one is given. An empty or missing value leaves
        // BirthDate unset.
        if (!string.IsNullOrEmpty(request.PkiBrazil?.BirthDate)) {
            parameters.BirthDate = Util.ParseDateStr(request.PkiBrazil.BirthDate);
        }
        var createRequest = new CreateOrderRequest2<PkiBrazilCertificateParameters> {
            CopyFromCertificate = request.CopyFromCertificate,
            TemplateId = template.Id,
            Parameters = parameters
        };
        return await CreateOrderAsync(createRequest, parameters);
    }

#if PARENT_USER_ORDER // BusinessService.UserOrders.cs builds CreateUserOrderAsync (Grant ID lookup, on the request 043 defines); this version reads request fields of another version (PkiBrazil, CopyFromCertificate)
    public async Task<Order> CreateUserOrderAsync(CreateUserOrderRequest request)
    {
        if (Agent.DefaultCAId is null) {
            throw new ApiException(ErrorCodes.AgentHasNoDefaultCA, "The agent has no default CA configured. Either configure a default CA or use a newer version of this API which allows the specification of the CA.");
        }

        // The parent integration chooses the template and supplies the user id and mobile phone,
        // so this path does not look up a template in the subscription.
        var parentUserIntegrationResult = await parentIntegrationHelper.CreateUserOrderAsync(request);

        var parameters = new PkiBrazilCertificateParameters {
            Name = request.Name,
            EmailAddress = request.EmailAddress,
            Cnpj = request.PkiBrazil?.Cnpj,
            CompanyName = request.PkiBrazil?.CompanyName,
            Cpf = request.PkiBrazil?.Cpf,
            OabNumero = request.PkiBrazil?.OabNumero,
            OabUF = request.PkiBrazil?.OabUF,
            RGNumero = request.PkiBrazil?.RGNumero,
            RGEmissor = request.PkiBrazil?.RGEmissor,
            RGEmissorUF = request.PkiBrazil?.RGEmissorUF,
        };
        if (!string.IsNullOrEmpty(request.PkiBrazil?.BirthDate)) {
            parameters.BirthDate = Util.ParseDateStr(request.PkiBrazil.BirthDate);
        }
        var createRequest = new CreateOrderRequest2<PkiBrazilCertificateParameters> {
            CopyFromCertificate = request.CopyFromCertificate,
            TemplateId = parentUserIntegrationResult.TemplateId,
            Parameters = parameters
        };

        var order = await CreateOrderAsync(createRequest, parameters, userId: parentUserIntegrationResult.UserId, mobilePhone: parentUserIntegrationResult.MobilePhone);

        return order;
    }
#endif
}
