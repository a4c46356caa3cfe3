/*
 * Runs the native host's commands, which arrive by name in a CommandMessage. The constructor finds
 * every public instance method marked with CommandAttribute. Execute then stores the request's
 * per-call state (trace flag, language, domain, licence, PKCS#11 modules), checks the licence when
 * the attribute or the message requires it, converts the JSON request into the method's parameter
 * and unwraps the ResultWrapper that comes back. Responses too large for one message are kept in
 * bufferedResponses: the add-on reads them in chunks by stream id and then releases them. Fields
 * persist across calls on one instance.
 */
using Melsano.Pki;
using Melsano.WebPKI.API;
using Melsano.WebPki.CommonApi;
using Melsano.WebPkiCore.Store;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Melsano.WebPkiCore.Api;

/// <summary>
/// The commands of the native host, called by name (the method's name, any case) from the
/// browser add-on's CommandMessage. Written from its callers (Program, the key store, the user
/// interface) after the command sets of the other hosts: commands marked VerifyLicense need a
/// Web PKI licence for the requesting domain (localhost is exempt), and the PKI SDK licence is
/// loaded by CommandsBase.
/// </summary>
public class Commands : CommandsBase
{
    /// <summary>
    /// An expired licence keeps working for this long after its expiration date.
    /// </summary>
    private static readonly TimeSpan licenseGracePeriod = TimeSpan.FromDays(30);

    /// <summary>
    /// This is the largest number of characters returned by one ReadBufferedResponse call, 524,288.
    /// </summary>
    private const int MaxBufferedResponseChunk = 512 * 1024;

    /// <summary>
    /// Command names are matched ignoring case, so "signData" and "SignData" find the same method.
    /// </summary>
    private readonly Dictionary<string, MethodInfo> commands = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Entries stay here until FinishBufferedResponse removes them.
    /// </summary>
    private readonly Dictionary<string, string> bufferedResponses = new();

    /// <summary>
    /// Kept per instance, so the expiry alert is shown at most once for the life of this Commands
    /// object.
    /// </summary>
    private bool expiredLicenseAlertShown;

    /// <summary>
    /// This is replaced on every Execute call and used by the certificate and signing commands of
    /// that same call.
    /// </summary>
    private List<string> pkcs11Modules;

    public Commands()
    {
        // If two marked methods share a name, for example overloads, the one enumerated last
        // replaces the earlier one.
        GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .Where(m => m.GetCustomAttribute<CommandAttribute>() != null)
            .ToList()
            .ForEach(m => commands[m.Name] = m);
    }

    public async Task<object> Execute(CommandMessage command)
    {
        // Per-request state is set before the command is validated, so it is already in place even
        // when Execute then throws.
        Config.Trace = command.Trace;
        Localization.SetLanguage(command);

        CurrentRequest.Domain = command.Domain;
        CurrentRequest.License = command.License;
        CurrentRequest.IsHomologDomain = false;
        pkcs11Modules = command.Pkcs11Modules;

        if (string.IsNullOrEmpty(command.Command) || !commands.TryGetValue(command.Command, out var method))
        {
            throw new WebPkiException("Unknown command: " + command.Command, ErrorCodes.COMMAND_NOT_FOUND);
        }
        if (string.IsNullOrEmpty(command.Domain))
        {
            throw new WebPkiException("The request has no domain", ErrorCodes.INVALID_PARAMETER);
        }

        var attribute = method.GetCustomAttribute<CommandAttribute>();
        // A command marked VerifyLicense is always checked against its restricted product level.
        // Any other command is checked, with no product level, only when the message itself asks
        // for a licence.
        if (attribute.VerifyLicense)
        {
            await CheckLicenseAsync(command.Domain, command.License, attribute.RestrictedToProductLevel);
        }
        else if (command.RequireLicense)
        {
            await CheckLicenseAsync(command.Domain, command.License, ProductLevels.None);
        }

        Logger.Trace("Executing command: " + method.Name);
        var parameters = method.GetParameters();
        object[] args;
        // A method with no parameter gets no arguments. A string parameter gets the request's raw
        // JSON text. Any other parameter type is deserialized from the request token, and a
        // missing request becomes null.
        if (parameters.Length == 0)
        {
            args = null;
        }
        else if (parameters[0].ParameterType == typeof(string))
        {
            args = new object[] { command.Request?.ToString() };
        }
        else
        {
            args = new object[] { command.Request == null ? null : ((JToken)command.Request).ToObject(parameters[0].ParameterType) };
        }

        // Every command method must return Task<ResultWrapper>; only its Result is handed back to
        // the caller.
        var result = await (Task<ResultWrapper>)method.Invoke(this, args);
        return result.Result;
    }

    /// <summary>
    /// Keeps a response too long for one message; the add-on reads it with readBufferedResponse.
    /// </summary>
    public string StoreBufferedResponse(string content)
    {
        // The "N" format gives 32 hexadecimal digits with no hyphens.
        var streamId = Guid.NewGuid().ToString("N");
        bufferedResponses[streamId] = content;
        return streamId;
    }

    #region Licence

    /// <summary>
    /// The licence must be signed by the vendor, grant the command's product level, not be
    /// expired (after 30 days of grace, with one alert) and list the domain; a request from
    /// localhost needs none.
    /// </summary>
    public async Task CheckLicenseAsync(string domain, object license, ProductLevels productLevel)
    {
        // The domain is trimmed and lower-cased before the localhost test and the pattern
        // matching.
        var normalizedDomain = domain.Trim().ToLower();
        var isLocalhost = CommonUtil.CheckIsLocalhostDomain(normalizedDomain);
        if (license == null)
        {
            // Localhost is the only domain that may omit the licence.
            if (isLocalhost) return;
            throw new WebPkiException("No Web PKI license was given for " + normalizedDomain, ErrorCodes.NO_PRODUCT_LICENSE);
        }

        var licenseInstance = License.GetInstance(license);
        if (!licenseInstance.VerifySignature())
        {
            throw new SensitiveInformationException("Invalid license", "The license signature is not valid", ErrorCodes.INVALID_PRODUCT_LICENSE);
        }
        // Product levels are compared as flags: every bit of the requested level must be present
        // in the licence. Localhost and a level of None skip this test.
        if (!isLocalhost && productLevel != ProductLevels.None && (licenseInstance.ProductLevel & productLevel) != productLevel)
        {
            throw new SensitiveInformationException("Invalid license", "The license does not grant the product level " + productLevel, ErrorCodes.INVALID_PRODUCT_FEATURE);
        }
        if (licenseInstance.Expiration != null && DateTimeOffset.Now > licenseInstance.Expiration)
        {
            // Past the expiration plus the 30-day grace period, the licence is rejected outright.
            if (DateTimeOffset.Now > licenseInstance.Expiration + licenseGracePeriod)
            {
                throw new SensitiveInformationException("Invalid license", $"The license expired on {licenseInstance.Expiration}", ErrorCodes.EXPIRED_PRODUCT_LICENSE);
            }
            if (!expiredLicenseAlertShown)
            {
                expiredLicenseAlertShown = true;
                // Example: a licence that expired 10.5 days ago has 19.5 days of grace left, which
                // Math.Ceiling rounds up to 20 days in the alert.
                var daysLeft = (int)Math.Ceiling((licenseInstance.Expiration.Value + licenseGracePeriod - DateTimeOffset.Now).TotalDays);
                await UserInterface.ShowAlertMessageAsync(string.Format(Localization.GetString(Localization.Messages.LicenseExpired), daysLeft, normalizedDomain));
            }
        }
        // Localhost still needs a valid signature and an unexpired licence, but its domain is
        // never compared with the licence's lists.
        if (isLocalhost) return;
        // This is set before the allowed-domains check, so later code in the same request can see
        // that the domain matched only a homolog pattern.
        CurrentRequest.IsHomologDomain = matches(normalizedDomain, licenseInstance.HomologDomains);
        if (!matches(normalizedDomain, licenseInstance.AllowedDomains) && !CurrentRequest.IsHomologDomain)
        {
            throw new SensitiveInformationException("Invalid license", $"The domain {normalizedDomain} is not licensed ({string.Join(", ", licenseInstance.AllowedDomains)})", ErrorCodes.INVALID_PRODUCT_LICENSE_DOMAIN);
        }
    }

    private static bool matches(string domain, IEnumerable<string> patterns)
    {
        // A null pattern list matches nothing.
        return patterns != null && patterns.Any(p => CommonUtil.CheckDomainPattern(domain, p));
    }

    #endregion

    #region Commands

    [Command]
    public Task<ResultWrapper> GetVersion()
    {
        return ResultWrapper.CreateTaskResult(BuildConfig.Version);
    }

    [Command]
    public Task<ResultWrapper> GetInfo(GetInfoRequest request)
    {
        var response = new GetInfoResponse
        {
            Version = BuildConfig.Version,
            OS = PlatformUtil.GetPlatformName(),
        };
        // A cancellation is written only when the request explicitly sets CancelInstances to true.
        // A null request skips it.
        if (request?.CancelInstances == true)
        {
            response.CancelRequested = Util.TryWriteCancellation();
        }
        return ResultWrapper.CreateTaskResult(response);
    }

    [Command]
    public Task<ResultWrapper> ListCertificates()
    {
        // The PKCS#11 modules from the current message are searched together with the other
        // stores.
        var certificates = KeyStore.Instance.ListAllCertificates(true, pkcs11Modules).ConvertAll(c => c.Certificate.ToModel());
        return ResultWrapper.CreateTaskResult(certificates);
    }

    [Command]
    public Task<ResultWrapper> ReadCertificate(ReadCertificateRequest request)
    {
        checkThumbprint(request?.CertificateThumbprint);
        return ResultWrapper.CreateTaskResult(KeyStore.Instance.LocateCertificate(request.CertificateThumbprint, pkcs11Modules).Certificate.EncodedValue);
    }

    [Command(VerifyLicense = true)]
    public Task<ResultWrapper> SignData(SignDataRequest request)
    {
        checkThumbprint(request?.CertificateThumbprint);
        // An empty array is rejected the same way as a missing one.
        if (request.Data == null || request.Data.Length == 0)
            throw new WebPkiException("The data to sign was not given", ErrorCodes.INVALID_PARAM_VALUE);
        var certificate = KeyStore.Instance.LocateCertificate(request.CertificateThumbprint, pkcs11Modules);
        var csp = certificate.GetSignatureCsp(resolveDigestAlgorithm(request.DigestAlgorithm));
        return ResultWrapper.CreateTaskResult(csp.SignData(request.Data));
    }

    [Command(VerifyLicense = true)]
    public Task<ResultWrapper> SignHash(SignHashRequest request)
    {
        checkThumbprint(request?.CertificateThumbprint);
        if (request.Hash == null || request.Hash.Length == 0)
            throw new WebPkiException("The hash to sign was not given", ErrorCodes.INVALID_PARAM_VALUE);
        var certificate = KeyStore.Instance.LocateCertificate(request.CertificateThumbprint, pkcs11Modules);
        var csp = certificate.GetSignatureCsp(resolveDigestAlgorithm(request.DigestAlgorithm));
        return ResultWrapper.CreateTaskResult(csp.SignHash(request.Hash));
    }

    [Command(VerifyLicense = true)]
    public Task<ResultWrapper> ListTokens(ListTokensModel request)
    {
        if (request?.Pkcs11Modules == null || request.Pkcs11Modules.Count == 0)
            throw new WebPkiException("No PKCS#11 module was given", ErrorCodes.INVALID_PARAM_VALUE);
        var tokens = new List<TokenModel>();
        foreach (var module in request.Pkcs11Modules)
        {
            // Each module's tokens are loaded separately so that every token model can record the
            // module it came from.
            foreach (var token in KeyStore.Instance.LoadTokens(new List<string> { module }))
            {
                var model = token.ToModel();
                model.Pkcs11Module = module;
                tokens.Add(model);
            }
        }
        return ResultWrapper.CreateTaskResult(tokens);
    }

    [Command(VerifyLicense = true, RestrictedToProductLevel = ProductLevels.AuthenticationOnly)]
    public Task<ResultWrapper> GenerateSoftwareRsaKeyPair(GenerateSoftwareRsaKeyPairRequest request)
    {
        var keyId = Util.CreateKeyId();
        // The returned keyId is how the caller later refers to the new private key.
        var csr = KeyStore.Instance.GenerateRsaKeyPair(keyId, request.KeySize, request.SubjectName, request.NonExportableKey);
        return ResultWrapper.CreateTaskResult(new GenerateKeyPairResponse
        {
            Csr = csr.GetPemEncoded(),
            PrivateKeyId = keyId,
            UserName = Environment.UserName,
            MachineName = Environment.MachineName,
        });
    }

    [Command]
    public Task<ResultWrapper> ReadBufferedResponse(ReadBufferedResponseRequest request)
    {
        if (string.IsNullOrEmpty(request?.StreamId) || !bufferedResponses.TryGetValue(request.StreamId, out var response))
            throw new WebPkiException("Unknown stream: " + request?.StreamId, ErrorCodes.INVALID_PARAMETER);
        // An offset equal to the length is allowed and returns an empty buffer. Example: with
        // 1,200,000 characters stored and an offset of 1,048,576, the chunk is 151,424 characters
        // long.
        if (request.Offset < 0 || request.Offset > response.Length)
            throw new WebPkiException("Invalid offset: " + request.Offset, ErrorCodes.INVALID_PARAM_VALUE);
        var length = Math.Min(MaxBufferedResponseChunk, response.Length - request.Offset);
        return ResultWrapper.CreateTaskResult(new ReadBufferedResponseResponse { Buffer = response.Substring(request.Offset, length) });
    }

    [Command]
    public Task<ResultWrapper> FinishBufferedResponse(FinishBufferedResponseRequest request)
    {
        if (string.IsNullOrEmpty(request?.StreamId))
            throw new WebPkiException("No stream was given", ErrorCodes.INVALID_PARAM_VALUE);
        // Removing an unknown stream id does nothing and does not throw.
        bufferedResponses.Remove(request.StreamId);
        return ResultWrapper.CreateTaskResult(new FinishBufferedContentResponse());
    }

    #endregion

    private static void checkThumbprint(byte[] thumbprint)
    {
        if (thumbprint == null || thumbprint.Length == 0)
            throw new WebPkiException("The certificate thumbprint was not given", ErrorCodes.INVALID_PARAM_VALUE);
    }

    private static DigestAlgorithm resolveDigestAlgorithm(string identifier)
    {
        if (string.IsNullOrEmpty(identifier))
            throw new WebPkiException("The digest algorithm was not given", ErrorCodes.INVALID_PARAM_VALUE);
        // Util.ResolveDigestAlgorithm is reached only with a non-empty identifier.
        return Util.ResolveDigestAlgorithm(identifier);
    }
}
