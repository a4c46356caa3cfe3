using System;
using System.Linq;
using Melsano.Pki.Stores;
using Newtonsoft.Json.Linq;
using System.Windows;
using Microsoft.Win32;
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Melsano.Pki.Pkcs11;
using Melsano.Pki.Cades;
using Melsano.Pki.Xml;
using Melsano.WebPki.CommonApi;
using System.Diagnostics;

namespace Melsano.WebPKI.API
{
    /// <summary>
    /// One instance serves many requests, so its fields act as caches shared by every command. The
    /// attribute table built in the constructor decides license checks, while CallCommand decides
    /// which method actually runs.
    /// </summary>
    public class Commands : CommandsBase
    {
        #region Command attributes and dictionaries

        // Command handlers look up
        private readonly Dictionary<string, MethodInfo> _commandMethodsByName;

        #endregion

        #region Configuration

        /// <summary>
        /// The versions string of this server
        /// </summary>
        private readonly string version;

        /// <summary>
        /// This is the byte limit for inline signature output (614400 = 600 × 1024). Larger outputs
        /// are parked in bufferizedContents, and ReadBufferedContent returns slices of at most this
        /// size.
        /// </summary>
        private static readonly int MAX_BIDIR_BUFFER_SIZE = 614400;
        /// <summary>
        /// This is the character limit per ReadBufferedResponse call (819200 = 800 × 1024). A
        /// 2,000,000-character response is read at offsets 0, 819200 and 1638400, and the last
        /// chunk holds 361600 characters.
        /// </summary>
        private static readonly int MAX_BIDIR_BUFFER_RETURN_SIZE = 819200;

        /// <summary>
        /// Starts as true, so setSignatureReturnContent parks oversized outputs unless a host turns
        /// this off. When it is false, content of any size is returned inline.
        /// </summary>
        private bool bufferizeContentReturn = true;

        /// <summary>
        /// Hosts can set this to decide whether large signature outputs come back inline or through
        /// the stream id protocol.
        /// </summary>
        public bool BufferizeContentReturn
        {
            get { return bufferizeContentReturn; }
            set { bufferizeContentReturn = value; }
        }
        #endregion

        #region Private attributes

        /// <summary>
        /// Certificates obtained from PKCS #11 tokens and keeps them between calls
        /// </summary>
        private Pkcs11TokenStore cachedPkcs11Store;

        /// <summary>
        /// Created lazily by getLoginProvider and then reused by every PKCS #11 store load, so all
        /// token loads share one login provider.
        /// </summary>
        private P11LoginProvider p11LoginProvider;

        /// <summary>
        /// Holds the last certificate returned by LocateCertificate or
        /// LocateLocalOrRemoteCertificate, so a repeat lookup with the same SHA-256 thumbprint
        /// skips store enumeration. getPkcs11Certificates clears it when it disposes the cached
        /// PKCS #11 store.
        /// </summary>
        private PKCertificateWithKey cachedLocateCertificate;

        /// <summary>
        /// Whether we have already alerted the user that his license expired
        /// </summary>
        private bool expiredLicenseDialogShown;

        /// <summary>
        /// Whether the previous Pkcs#11 load attempt has failed
        /// </summary>
        private bool previousPkcs11LoadHasFailed;

        /// <summary>
        /// Whether the last checked request carried a license
        /// </summary>
        private bool licenseGrantsAccess;

        /// <summary>
        /// The current request domain
        /// </summary>
        private string curRequestDomain;
        #endregion

        /// <summary>
        /// OpenFile compares this list with FileInfo.Extension.ToLower(), so entries only match
        /// when written in lower case with the leading dot. The same three resolver keys supply the
        /// default extensions of the PDF, CAdES and XML outputs passed to
        /// setSignatureReturnContent.
        /// </summary>
        private List<string> FILES_EXTENSIONS_ALLOWED_TO_READ = new List<string>() { StringResolver.GetString(1677260029), StringResolver.GetString(1677260008), StringResolver.GetString(1677260007) };

        /// <summary>
        /// Remote-device certificates, keyed by the Base64 text of their SHA-256 thumbprint. Each
        /// entry is created once in LocateLocalOrRemoteCertificate, and nothing in this class
        /// removes entries, so the MobileClient connection built for a thumbprint is reused by
        /// later calls.
        /// </summary>
        private Dictionary<string, PKCertificateWithKey> mobileCertificates = new Dictionary<string, PKCertificateWithKey>();

        /// <summary>
        /// Signature outputs too large to return inline, keyed by a GUID stream id.
        /// ReadBufferedContent serves slices from them, and FinishBufferedContent closes and
        /// removes the stream.
        /// </summary>
        private Dictionary<string, MemoryStream> bufferizedContents = new Dictionary<string, MemoryStream>();

        /// <summary>
        /// Response strings registered by StoreBufferedResponse. ReadBufferedResponse serves them
        /// in chunks until FinishBufferedResponse removes the entry.
        /// </summary>
        private Dictionary<string, string> bufferedResponses = new Dictionary<string, string>();

        /// <summary>
        /// These three values are OR-ed into ServicePointManager.SecurityProtocol by
        /// setupTlsProtocolSupport. They are kept as ints and cast to SecurityProtocolType where
        /// they are used.
        /// </summary>
        static readonly int TLS1p1_PROTOCOL_VALUE = 768;
        static readonly int TLS1p2_PROTOCOL_VALUE = 3072;
        static readonly int TLS1p3_PROTOCOL_VALUE = 12288;

        #region Constructor

        /// <summary>
        /// Builds the case-insensitive name-to-method table from every [Command] method and sets a
        /// static library flag. CallCommand does not use this table; Execute uses it only to find
        /// the attribute that drives license checks.
        /// </summary>
        public Commands(string version)
        {
            // OrdinalIgnoreCase keys match the OrdinalIgnoreCase comparisons in CallCommand, so a
            // name that dispatches also finds its attribute.
            _commandMethodsByName = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            // The first pass looks only at methods declared on the runtime type. An override or
            // new command in a subclass therefore claims the name before the base method is seen.
            GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)
                .Where(m => m.GetCustomAttributes(typeof(CommandAttribute), true).Length > 0)
                .ToList().ForEach(command => _commandMethodsByName[command.Name] = command);

            // The second pass also sees inherited methods and adds only names still missing. The
            // Where filter runs fully before ForEach inserts anything, and overloads sharing a
            // name inside one pass end with the last one reflection returns.
            GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public)
                .Where(m => m.GetCustomAttributes(typeof(CommandAttribute), true).Length > 0)
                .Where(m => !_commandMethodsByName.ContainsKey(m.Name))
                .ToList().ForEach(m => _commandMethodsByName[m.Name] = m);


            this.version = version;

            // PkiConfig is reached through the type name, so this flag is static and applies to
            // the whole process, not only this instance.
            Melsano.Pki.PkiConfig.LappEnabled = true;
        }
        #endregion
        #region Command execution

        /// <summary>
        /// Executes a single command and for one original request.
        /// </summary>
        /// <param name="request">The request from a single command</param>
        /// <returns></returns>
        public virtual object Execute(CommandMessage request)
        {
            // An empty AppDataRootPath leaves the earlier value in place instead of clearing it,
            // so that setting can carry over from a previous request.
            if (!string.IsNullOrEmpty(request.AppDataRootPath))
            {
                Config.AppDataRootPath = request.AppDataRootPath;
            }
            // Config, Language and CurrentRequest are assigned for every request, so each call
            // overwrites what the previous request left. Commands later read them, for example
            // CurrentRequest.Pkcs11Modules in getUserCertificates.
            Config.Trace = request.Trace;

            Language.SetByName(request.Language);

            // These are assigned before the validation below, so even a request that fails on a
            // missing command or domain leaves its values in CurrentRequest.
            CurrentRequest.Domain = request.Domain;
            CurrentRequest.License = request.License;
            CurrentRequest.Pkcs11Modules = request.Pkcs11Modules;

            // Both the empty-command and empty-domain checks run before any license check or
            // dispatch.
            if (string.IsNullOrEmpty(request.Command))
                throw new WebPkiException(StringResolver.GetString(1677259922), ErrorCodes.COMMAND_NOT_FOUND);

            if (string.IsNullOrEmpty(request.Domain))
                throw new WebPkiException(StringResolver.GetString(1677259943), ErrorCodes.INVALID_PARAMETER);

            MethodInfo methodInfo;
            // Only a name found in the attribute table triggers the license checks and updates
            // curRequestDomain. A name that is not in the table still goes on to CallCommand,
            // which throws COMMAND_NOT_FOUND when nothing matches.
            if (_commandMethodsByName.TryGetValue(request.Command, out methodInfo))
            {
                // First() always finds an attribute, because only methods carrying
                // CommandAttribute were put into the table.
                var commandAttribute = (CommandAttribute)methodInfo.GetCustomAttributes(typeof(CommandAttribute), true).First();
                // Commands marked VerifyLicense always need a valid license or a localhost domain,
                // and they may also demand a product level. Other commands check the license only
                // when the request asks for it.
                if (commandAttribute.VerifyLicense)
                {
                    CheckLicense(request, commandAttribute.RestrictedToProductLevel);
                }
                else
                {
                    // Only an explicit true in RequireLicense triggers the check here.
                    if (request.RequireLicense == true)
                    {
                        // Called without a product level, so only the license signature, expiry
                        // and domain are checked.
                        CheckLicense(request);
                    }
                }

                // The authorization and access dialogs show this domain. Names missing from the
                // attribute table leave the previous request's domain here.
                curRequestDomain = request.Domain;
            }

            try
            {
                // The payload is cast, not parsed. A payload that is not a JToken gives null, and
                // any command that calls ToObject on it then fails inside the try, where the catch
                // blocks below decide how the error surfaces.
                JToken requestToken = request.Request as JToken;
                var result = CallCommand(request, requestToken);
                return result;
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                // Exceptions wrapped by reflection are unwrapped first. Because
                // previousPkcs11LoadHasFailed is an out argument, TryCreateMapped rewrites it on
                // every such failure, and a true value makes the next getUserCertificates reload
                // the PKCS #11 store.
                if (e.InnerException != null
                    && Extensions.TryCreateMapped(e.InnerException, out WebPkiException apiExpMapped, out previousPkcs11LoadHasFailed))
                {
                    throw apiExpMapped;
                }

                // A plain rethrow keeps the original stack trace when no mapping applies.
                throw;
            }
            catch (Exception e)
            {

                WebPkiException webPkiException;
                // Any other exception goes through the same mapping. The flag is again overwritten
                // whether or not a mapping is found.
                if (Extensions.TryCreateMapped(e, out webPkiException, out previousPkcs11LoadHasFailed))
                {
                    throw webPkiException;
                }

                throw;
            }
        }
        #endregion

        #region Buffering and import/export buffering
        /// <summary>
        /// Registers a response string under a new id for chunked reading. The entry stays in
        /// memory until FinishBufferedResponse removes it.
        /// </summary>
        public string StoreBufferedResponse(string content)
        {
            // The id comes from a resolved template with a new GUID as its only argument.
            // Dictionary.Add below throws on a duplicate key, so the GUID is what keeps the keys
            // distinct.
            var streamId = string.Format(StringResolver.GetString(1677260662), Guid.NewGuid());
            Util.Trace(string.Format(StringResolver.GetString(1677260652), streamId, content.Length));

            // content must not be null, since its Length is traced above before it is stored.
            bufferedResponses.Add(streamId, content);

            return streamId;
        }

        #endregion

        /// <summary>
        /// Dispatches by comparing the command name with each resolved name in turn,
        /// case-insensitively, and the first match wins. Most branches deserialize the JToken into
        /// the typed request for that command. Errors raised here reach the catch blocks in
        /// Execute.
        /// </summary>
        protected virtual object CallCommand(CommandMessage request, JToken req)
        {
            #region Misc

            // Commands without parameters ignore the payload, so req may be null for them.
            if (request.Command.Equals(StringResolver.GetString(1677260595), StringComparison.OrdinalIgnoreCase))
            {
                return GetVersion();
            }
            if (request.Command.Equals(StringResolver.GetString(1677260576), StringComparison.OrdinalIgnoreCase))
            {
                // When the payload is not a JToken, req is null here and ToObject throws before
                // the command runs. Execute's catch blocks then handle that exception.
                return GetInfo(req.ToObject<GetInfoRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677260754), StringComparison.OrdinalIgnoreCase))
            {
                return ImportPkcs12();
            }
            if (request.Command.Equals(StringResolver.GetString(1677260737), StringComparison.OrdinalIgnoreCase))
            {
                return ListCertificates();
            }
            if (request.Command.Equals(StringResolver.GetString(1677260776), StringComparison.OrdinalIgnoreCase))
            {
                return AuthorizeCertificateAccess();
            }
            if (request.Command.Equals(StringResolver.GetString(1677260681), StringComparison.OrdinalIgnoreCase))
            {
                return ReadCertificate(req.ToObject<ReadCertificateRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677260723), StringComparison.OrdinalIgnoreCase))
            {
                return SignData(req.ToObject<SignDataRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677260706), StringComparison.OrdinalIgnoreCase))
            {
                return SignHash(req.ToObject<SignHashRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677260381), StringComparison.OrdinalIgnoreCase))
            {
                return SignHashBatch(req.ToObject<SignHashBatchRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677260353), StringComparison.OrdinalIgnoreCase))
            {
                return SignHashes(req.ToObject<SignHashesRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677260406), StringComparison.OrdinalIgnoreCase))
            {
                return AuthorizeSignatures(req.ToObject<AuthorizeSignaturesRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677260316), StringComparison.OrdinalIgnoreCase))
            {
                return ShowFolderBrowser(req.ToObject<ShowFolderBrowserRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677260292), StringComparison.OrdinalIgnoreCase))
            {
                return ShowFileBrowser(req.ToObject<ShowFileBrowseRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677260334), StringComparison.OrdinalIgnoreCase))
            {
                return DownloadToFolder(req.ToObject<DownloadToFolderRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677260497), StringComparison.OrdinalIgnoreCase))
            {
                // openFolder and openFile take the raw payload cast to string. The cast only works
                // when request.Request holds a .NET string; a JToken there throws
                // InvalidCastException.
                return OpenFolder((string)request.Request);
            }
            if (request.Command.Equals(StringResolver.GetString(1677260486), StringComparison.OrdinalIgnoreCase))
            {
                return OpenFile((string)request.Request);
            }
            #endregion

            #region Signature services
            if (request.Command.Equals(StringResolver.GetString(1677260529), StringComparison.OrdinalIgnoreCase))
            {
                return SignCades(req.ToObject<SignCadesRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677260513), StringComparison.OrdinalIgnoreCase))
            {
                return SignPdf(req.ToObject<SignPdfRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677260435), StringComparison.OrdinalIgnoreCase))
            {
                return SignXml(req.ToObject<SignXmlRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677260429), StringComparison.OrdinalIgnoreCase))
            {
                return OpenCades(req.ToObject<OpenCadesSignatureRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677260477), StringComparison.OrdinalIgnoreCase))
            {
                return OpenPades(req.ToObject<OpenPadesSignatureRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677260461), StringComparison.OrdinalIgnoreCase))
            {
                return OpenXmlSignature(req.ToObject<OpenXmlSignatureRequest>());
            }

            #endregion

            #region Hardware key management services
            // Key-management commands take request models whose type names end in Model or
            // Request. Their deserialization works the same way as above.
            if (request.Command.Equals(StringResolver.GetString(1677259092), StringComparison.OrdinalIgnoreCase))
            {
                return ListTokens(req.ToObject<ListTokensModel>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677259077), StringComparison.OrdinalIgnoreCase))
            {
                return GenerateSoftwareRsaKeyPair(req.ToObject<GenerateSoftwareRsaKeyPairRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677259034), StringComparison.OrdinalIgnoreCase))
            {
                return GenerateTokenRsaKeyPair(req.ToObject<GenerateTokenRsaKeyPairRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677259012), StringComparison.OrdinalIgnoreCase))
            {
                return ImportCertificate(req.ToObject<ImportCertificateRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677259052), StringComparison.OrdinalIgnoreCase))
            {
                return ImportTokenCertificate(req.ToObject<ImportTokenCertificateRequest>());
            }
            #endregion

            #region Encryption and decryption
            // Besides encryption, this group holds mutual-TLS requests, key-id signing and the
            // readers and finishers for buffered content and buffered responses.
            if (request.Command.Equals(StringResolver.GetString(1677259209), StringComparison.OrdinalIgnoreCase))
            {
                return SendAuthenticatedRequest(req.ToObject<AuthenticatedRequestModel>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677259240), StringComparison.OrdinalIgnoreCase))
            {
                return ReadBufferedContent(req.ToObject<ReadBufferedContentRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677259158), StringComparison.OrdinalIgnoreCase))
            {
                return FinishBufferedContent(req.ToObject<FinishBufferedContentRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677259186), StringComparison.OrdinalIgnoreCase))
            {
                return KeySignData(req.ToObject<KeySignDataRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677259168), StringComparison.OrdinalIgnoreCase))
            {
                return KeySignHash(req.ToObject<KeySignHashRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677258838), StringComparison.OrdinalIgnoreCase))
            {
                return ReadBufferedResponse(req.ToObject<ReadBufferedResponseRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677258877), StringComparison.OrdinalIgnoreCase))
            {
                return FinishBufferedResponse(req.ToObject<FinishBufferedResponseRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677258782), StringComparison.OrdinalIgnoreCase))
            {
                return Encrypt(req.ToObject<EncryptRequest>());
            }
            if (request.Command.Equals(StringResolver.GetString(1677258760), StringComparison.OrdinalIgnoreCase))
            {
                return Decrypt(req.ToObject<DecryptRequest>());
            }
            #endregion

            // Reached when no resolved name matched. The command name is appended to the resolved
            // message.
            throw new WebPkiException(StringResolver.GetString(1677258810) + request.Command, ErrorCodes.COMMAND_NOT_FOUND);
        }

        #region License

        /// <summary>
        /// Check if the license matches the requested domain.
        /// </summary>
        /// <param name="request">the request message, which contains the URL (domain) and the license</param>
        protected void CheckLicense(CommandMessage request, ProductLevels commandProductLevel = ProductLevels.None)
        {
            // The object cast fixes this call to the three-argument overload at compile time.
            CheckLicense(request.Domain, (object)request.License, commandProductLevel);
        }

        /// <summary>
        /// Check if the license matches the requested domain.
        /// </summary>
        /// <param name="url">The target URL</param>
        /// <param name="license">The license object</param>
        protected void CheckLicense(string url, object license, ProductLevels commandProductLevel = ProductLevels.None)
        {
            // A license keeps working for 30 days after its Expiration, with a one-time warning
            // dialog. After that it is rejected.
            var gracePeriod = TimeSpan.FromDays(30);
            // The trimmed, lower-cased domain is used for the localhost test, the domain pattern
            // checks and the messages. A null url throws here.
            var normalizedUrl = url.Trim().ToLower();
            var isLocalhost = CommonUtil.CheckIsLocalhostDomain(normalizedUrl);

            // Check the request has a license or is up at localhost
            if (license == null && !isLocalhost)
            {
                // A request without a license is accepted only from a localhost domain.
                throw new WebPkiException(StringResolver.GetString(1677258786), ErrorCodes.NO_PRODUCT_LICENSE);
            }

            if (license != null)
            {
                // Any exception raised while parsing the license object propagates out of this
                // method.
                var licenseInstance = License.GetInstance(license);
                // The signature is verified even for localhost, so a license that is present but
                // fails verification is rejected everywhere.
                if (!licenseInstance.VerifySignature())
                {
                    // Every license failure in this method passes the same resolved text as its
                    // first argument, with the specific detail in the second.
                    throw new SensitiveInformationException(StringResolver.GetString(1677258907), StringResolver.GetString(1677258893), ErrorCodes.INVALID_PRODUCT_LICENSE);
                }
                // Check whether the license grants the product level required by the command
                if (!isLocalhost && commandProductLevel != ProductLevels.None)
                {
                    // Product levels are tested as bit flags: every bit the command needs must be
                    // set in the license. For example, a command needing 0b10 passes with a
                    // license of 0b11 (0b11 & 0b10 = 0b10) and fails with 0b01 (0b01 & 0b10 = 0).
                    if ((licenseInstance.ProductLevel & commandProductLevel) != commandProductLevel)
                    {
                        throw new SensitiveInformationException(StringResolver.GetString(1677258907), StringResolver.GetString(1677259612) + commandProductLevel.ToString(), ErrorCodes.INVALID_PRODUCT_FEATURE);
                    }
                }
                // A null Expiration skips both expiry checks.
                if (licenseInstance.Expiration != null && DateTimeOffset.Now > licenseInstance.Expiration)
                {
                    // Example: with Expiration on day 0, a request on day 10 only warns, while a
                    // request on day 31 throws EXPIRED_PRODUCT_LICENSE.
                    if (DateTimeOffset.Now > (licenseInstance.Expiration + gracePeriod))
                    {
                        throw new SensitiveInformationException(StringResolver.GetString(1677258907), string.Format(StringResolver.GetString(1677259618), licenseInstance.Expiration), ErrorCodes.EXPIRED_PRODUCT_LICENSE);
                    }
                    // Alert the user license will expire, if he didnt even know.
                    if (expiredLicenseDialogShown == false)
                    {
                        // Ceiling counts a partial day as a whole one, so 10.2 days left shows as
                        // 11. Value cannot fail here, because Expiration was checked for null
                        // above.
                        var daysLeft = (int)Math.Ceiling((licenseInstance.Expiration + gracePeriod - DateTimeOffset.Now).Value.TotalDays);

                        // The request waits until the user closes this message box.
                        MessageBox.Show(
                            string.Format(Language.GetString(Messages.LicenseExpired), daysLeft.ToString(), normalizedUrl),
                            Language.GetString(Messages.Alert));
                        // The flag is set after the dialog, so the warning appears once per
                        // Commands instance, not once per request.
                        expiredLicenseDialogShown = true;
                    }
                }

                // A request from anywhere other than localhost must match either the allowed or
                // the homologation domain patterns. The error message lists only AllowedDomains.
                if (!isLocalhost && !CheckDomain(normalizedUrl, licenseInstance.AllowedDomains) && !CheckDomain(normalizedUrl, licenseInstance.HomologDomains))
                {
                    throw new SensitiveInformationException(StringResolver.GetString(1677258907), string.Format(StringResolver.GetString(1677259572), normalizedUrl, string.Join(StringResolver.GetString(1677259655), licenseInstance.AllowedDomains)), ErrorCodes.INVALID_PRODUCT_LICENSE_DOMAIN);
                }
            }

            // Records only whether a license object was present. A localhost request without a
            // license leaves this false.
            licenseGrantsAccess = license != null;


        }

        /// <summary>
        /// Verifies if a given URL pattern is valid
        /// </summary>
        protected bool CheckDomain(string domain, IEnumerable<string> patterns)
        {
            // A null pattern list or a null domain never matches. This lets a license without
            // homologation domains fall back cleanly to its allowed domains.
            if (patterns == null || domain == null) return false;
            foreach (var pattern in patterns)
            {
                // Returns on the first pattern CommonUtil.CheckDomainPattern accepts, so the order
                // of the patterns never changes the result.
                if (CommonUtil.CheckDomainPattern(domain, pattern)) return true;
            }
            return false;
        }

        #endregion

        #region Helper methods
        #region Command Methods
        #region Misc


        /// <summary>
        /// The command "getVersion"
        /// </summary>
        /// <returns></returns>
        [Command]
        public virtual string GetVersion()
        {
            return version;
        }

        /// <summary>
        /// The command "getInfo"
        /// </summary>
        /// <returns></returns>
        [Command]
        public virtual GetInfoResponse GetInfo(GetInfoRequest req)
        {
            // OS is filled from a fixed resolved string, not read from the running system.
            GetInfoResponse response = new GetInfoResponse
            {
                Version = version,
                OS = StringResolver.GetString(1677259708)
            };

            // CancelInstances only writes a timestamp file to Config.CancelFilePath.
            // CancelRequested reports that this write succeeded.
            if (req.CancelInstances)
            {
                try
                {
                    var file = new FileInfo(Config.CancelFilePath);
                    // The parent folder is created first, because File.WriteAllText does not
                    // create missing directories.
                    if (!file.Directory.Exists)
                    {
                        file.Directory.Create();
                    }
                    // Each call overwrites the file with the current time, using a resolved format
                    // and ASCII encoding.
                    File.WriteAllText(file.FullName, DateTimeOffset.Now.ToString(StringResolver.GetString(1677259694)), System.Text.Encoding.ASCII);
                    response.CancelRequested = true;
                }
                catch (Exception e)
                {
                    // Any failure is logged and the response is still returned, with
                    // CancelRequested left unset.
                    Util.Log(StringResolver.GetString(1677259686), e);
                }
            }

            return response;
        }

        /// <summary>
        /// The command "importPkcs12"; opens a dialog for the currently logged on user to import
        /// a PFX certificate to the machine
        /// </summary>
        /// <returns></returns>
        [Command]
        public virtual object ImportPkcs12()
        {
            // Only the two domains that isPopUpRequest accepts may open the import wizard. Any
            // other domain gets false and sees no dialog.
            if (!isPopUpRequest(CurrentRequest.Domain))
                return false;

            // The wizard needs an STA thread, so it runs through Util.RunInStaThread inside a
            // WaitDialog. The wizard's outcome is never inspected.
            Util.RunInStaThread(() =>
            {
                WaitDialog.Show(Language.GetString(Messages.ImportingCertificate),
                    () => Melsano.WebPKI.API.PKI.CapiUtil.ShowImportCertificateWizard(System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, null));
            });

            return true;
        }

        /// <summary>
        /// The command "listCertificates". Returns a list of certificates that
        /// display at least 1 signature key
        /// </summary>
        /// <returns></returns>
        [Command]
        public virtual List<CertificateModel> ListCertificates()
        {
            // Always passes forceReload true, so tokens inserted or removed since the last call
            // are seen, and then maps each certificate with a key to its model.
            return getUserCertificates(true).ConvertAll(c => c.Certificate.ToModel());
        }

        /// <summary>
        /// The command "authorizeCertificateAccess": asks the user for authorization to grant
        /// given access to a certificate, returns the authorization result
        /// </summary>
        /// <returns></returns>
        [Command]
        public virtual AuthorizeCertificateAccessResponse AuthorizeCertificateAccess()
        {
            // Starts as not authorized, so a cancelled or closed dialog returns Authorized false.
            AuthorizeCertificateAccessResponse res = new AuthorizeCertificateAccessResponse
            {
                Authorized = false
            };
            Util.RunInStaThread(() =>
            {
                // Uses curRequestDomain as set by Execute for the current command.
                var dialog = new AuthorizeCertificateAccessDialog(curRequestDomain);
                // Only an explicit true from the dialog authorizes; false and null both leave the
                // defaults. DontAskAgain is copied only when the user authorizes.
                if (dialog.ShowDialogThrowingExceptions() == true)
                {
                    res.Authorized = true;
                    res.DontAskAgain = dialog.DontAskAgain;
                }
            });
            return res;
        }

        /// <summary>
        /// The command "readCertificate": Returns the user's chosen certificate
        /// in ASN.1 binary form
        /// </summary>
        /// <param name="request">The request containing the specifications</param>
        /// <returns></returns>
        [Command]
        public virtual byte[] ReadCertificate(ReadCertificateRequest request)
        {
            // A null or empty thumbprint is rejected before any store is enumerated.
            if (request.CertificateThumbprint == null || request.CertificateThumbprint.Length == 0)
            {
                throw new WebPkiException(StringResolver.GetString(1677259361), ErrorCodes.INVALID_PARAM_VALUE);
            }
            // Returns the certificate's encoded bytes. LocateCertificate throws
            // CERTIFICATE_NOT_FOUND when nothing matches and caches a hit for later commands.
            return LocateCertificate(request.CertificateThumbprint).Certificate.EncodedValue;
        }

        /// <summary>
        /// The command "signData": Signs data using the spefied certificate and digest algorithm.
        /// </summary>
        /// <param name="request">the request carrying the sign data parameters</param>
        /// <returns></returns>
        [Command(VerifyLicense = true)]
        public virtual byte[] SignData(SignDataRequest request)
        {
            // Validate parameters
            if (request.CertificateThumbprint == null || request.CertificateThumbprint.Length == 0)
                throw new WebPkiException(StringResolver.GetString(1677259361), ErrorCodes.INVALID_PARAM_VALUE);
            // Empty data is rejected as well as null data.
            if (request.Data == null || request.Data.Length == 0)
                throw new WebPkiException(StringResolver.GetString(1677259307), ErrorCodes.INVALID_PARAM_VALUE);
            if (string.IsNullOrEmpty(request.DigestAlgorithm))
                throw new WebPkiException(StringResolver.GetString(1677259468), ErrorCodes.INVALID_PARAM_VALUE);
            // The algorithm may be given as an OID or as a name; an unknown one throws
            // UNSUPPORTED_DIGEST_ALGORITHM.
            var digestAlgorithm = resolveDigestAlgorithm(request.DigestAlgorithm);

            // Retrieve certificate from enumeration
            PKCertificateWithKey certificateInfo = LocateCertificate(request.CertificateThumbprint);

            // The CSP is bound to the resolved digest algorithm. SignData is given the raw data,
            // while SignHash below is given a digest the caller already computed.
            Melsano.Pki.ISignatureCsp crypto = certificateInfo.GetSignatureCsp(digestAlgorithm);
            return crypto.SignData(request.Data);
        }

        /// <summary>
        /// The command "signHash"
        /// </summary>
        /// <param name="request">The request carrying the sign hash parameters</param>
        /// <returns></returns>
        [Command(VerifyLicense = true)]
        public virtual byte[] SignHash(SignHashRequest request)
        {
            // Validate parameters
            if (request.CertificateThumbprint == null || request.CertificateThumbprint.Length == 0)
                throw new WebPkiException(StringResolver.GetString(1677259361), ErrorCodes.INVALID_PARAM_VALUE);
            // The digest must be non-empty. Its length is passed through unchanged to the CSP.
            if (request.Hash == null || request.Hash.Length == 0)
                throw new WebPkiException(StringResolver.GetString(1677259420), ErrorCodes.INVALID_PARAM_VALUE);
            if (string.IsNullOrEmpty(request.DigestAlgorithm))
                throw new WebPkiException(StringResolver.GetString(1677259468), ErrorCodes.INVALID_PARAM_VALUE);
            var digestAlgorithm = resolveDigestAlgorithm(request.DigestAlgorithm);

            // Retrieve certificate from enumeration
            PKCertificateWithKey certificateInfo = LocateCertificate(request.CertificateThumbprint);
            
            Melsano.Pki.ISignatureCsp crypto = certificateInfo.GetSignatureCsp(digestAlgorithm);
            // Signs the digest supplied by the caller. The digest algorithm tells the CSP which
            // algorithm produced it.
            return crypto.SignHash(request.Hash);
        }

        /// <summary>
        /// The command "keySignData": Signs data using the spefied certificate and digest algorithm.
        /// </summary>
        /// <param name="request">the request carrying the sign data parameters</param>
        /// <returns></returns>
        [Command(VerifyLicense = true)]
        public virtual byte[] KeySignData(KeySignDataRequest request)
        {
            // Validate parameters
            if (request.Data == null || request.Data.Length == 0)
                throw new WebPkiException(StringResolver.GetString(1677259307), ErrorCodes.INVALID_PARAM_VALUE);
            if (string.IsNullOrEmpty(request.DigestAlgorithm))
                throw new WebPkiException(StringResolver.GetString(1677259468), ErrorCodes.INVALID_PARAM_VALUE);
            var digestAlgorithm = resolveDigestAlgorithm(request.DigestAlgorithm);

            // The key is looked up by id instead of by certificate. An empty TokenSerialNumber
            // selects a software key; otherwise the key is searched on the named PKCS #11 token.
            IPrivateKey privateKey = getPrivateKey(request.PrivateKeyId,
                request.TokenSerialNumber, request.Pkcs11Modules);

            Melsano.Pki.ISignatureCsp crypto = privateKey.GetSignatureCsp(digestAlgorithm);
            return crypto.SignData(request.Data);
        }

        /// <summary>
        /// The command "keySignHash"
        /// </summary>
        /// <param name="request">The request carrying the sign hash parameters</param>
        /// <returns></returns>
        [Command(VerifyLicense = true)]
        public virtual byte[] KeySignHash(KeySignHashRequest request)
        {
            // Validate parameters
            if (request.Hash == null || request.Hash.Length == 0)
                throw new WebPkiException(StringResolver.GetString(1677259420), ErrorCodes.INVALID_PARAM_VALUE);
            // Unlike KeySignData, this method has no separate empty check for DigestAlgorithm
            // before the algorithm is resolved.
            var digestAlgorithm = resolveDigestAlgorithm(request.DigestAlgorithm);

            IPrivateKey privateKey = getPrivateKey(request.PrivateKeyId,
                request.TokenSerialNumber, request.Pkcs11Modules);

            Melsano.Pki.ISignatureCsp crypto = privateKey.GetSignatureCsp(digestAlgorithm);
            // Uses the same key lookup as KeySignData but signs a digest the caller already
            // computed.
            return crypto.SignHash(request.Hash);
        }

        /// <summary>
        /// The command "signHashBatch":
        /// </summary>
        /// <param name="request">The request carrying the sign hash parameters</param>
        /// <returns></returns>
        [Command(VerifyLicense = true)]
        public virtual SignHashBatchResponse SignHashBatch(SignHashBatchRequest request)
        {
            // Validate parameters
            if (request.CertificateThumbprint == null || request.CertificateThumbprint.Length == 0)
                throw new WebPkiException(StringResolver.GetString(1677259361), ErrorCodes.INVALID_PARAM_VALUE);
            if (request.Batch == null || request.Batch.Count == 0)
                throw new WebPkiException(StringResolver.GetString(1677259441), ErrorCodes.INVALID_PARAM_VALUE);
            if (string.IsNullOrEmpty(request.DigestAlgorithm))
                throw new WebPkiException(StringResolver.GetString(1677259468), ErrorCodes.INVALID_PARAM_VALUE);
            var digestAlgorithm = resolveDigestAlgorithm(request.DigestAlgorithm);

            // The certificate and CSP are resolved once and reused for every hash, so all items in
            // the batch share one digest algorithm.
            PKCertificateWithKey cert = LocateCertificate(request.CertificateThumbprint);
            ISignatureCsp csp = cert.GetSignatureCsp(digestAlgorithm);
            SignHashBatchResponse resp = new SignHashBatchResponse
            {
                Signatures = new List<byte[]>()
            };

            // Signatures are added in batch order. An exception on any item ends the command with
            // no partial result.
            request.Batch.ForEach(hash =>
            {
                byte[] signature = csp.SignHash(hash);
                resp.Signatures.Add(signature);
            });
            return resp;
        }

        /// <summary>
        /// The command "signHashes"
        /// </summary>
        /// <param name="request">The request carrying the sign hash parameters</param>
        /// <returns></returns>
        [Command(VerifyLicense = true)]
        public virtual SignHashBatchResponse SignHashes(SignHashesRequest request)
        {
            // Validate parameters
            if (request.CertificateThumbprint == null || request.CertificateThumbprint.Length == 0)
                throw new WebPkiException(StringResolver.GetString(1677259361), ErrorCodes.INVALID_PARAM_VALUE);

            // Here each hash carries its own algorithm, unlike SignHashBatch, which uses one
            // algorithm for all.
            if (request.Hashes == null || request.Hashes.Count == 0)
                throw new WebPkiException(StringResolver.GetString(1677259441), ErrorCodes.INVALID_PARAM_VALUE);

            // One CSP per distinct digest OID, so a request with five SHA-256 hashes and two
            // SHA-512 hashes creates only two CSPs.
            var cspDictionary = new Dictionary<string, ISignatureCsp>();

            PKCertificateWithKey cert = LocateCertificate(request.CertificateThumbprint);
            foreach (var hash in request.Hashes)
            {
                // Every algorithm is resolved before anything is signed, so an unknown one fails
                // the whole request up front.
                DigestAlgorithm digestAlgorithm = resolveDigestAlgorithm(hash.Algorithm);
                // The algorithm is rewritten to its OID inside the request item. A name and its
                // OID then map to the same key, and the signing loop below finds the CSP by that
                // OID.
                hash.Algorithm = digestAlgorithm.Oid;

                if (!cspDictionary.ContainsKey(hash.Algorithm))
                {
                    Util.Trace(StringResolver.GetString(1677262155) + hash.Algorithm);
                    cspDictionary[hash.Algorithm] = cert.GetSignatureCsp(digestAlgorithm);
                }
            }

            SignHashBatchResponse resp = new SignHashBatchResponse
            {
                Signatures = new List<byte[]>()
            };


            // The second pass signs in request order, so Signatures[i] belongs to Hashes[i].
            foreach (var hash in request.Hashes)
            {
                byte[] signature = cspDictionary[hash.Algorithm].SignHash(hash.Value);
                resp.Signatures.Add(signature);
            }
            return resp;
        }

        /// <summary>
        /// The command "authorizeSignatures"
        /// </summary>
        /// <param name="request">The request carrying the sign hash parameters</param>
        /// <returns></returns>
        [Command]
        public virtual AuthorizeSignaturesResponse AuthorizeSignatures(AuthorizeSignaturesRequest request)
        {
            // Validate parameters
            if (request.CertificateThumbprint == null || request.CertificateThumbprint.Length == 0)
                throw new WebPkiException(StringResolver.GetString(1677259361), ErrorCodes.INVALID_PARAM_VALUE);
            // SignatureCount must be at least 1. A count of 1 opens the single-signature dialog,
            // and any larger count opens the multiple-signature dialog.
            if (request.SignatureCount < 1)
                throw new WebPkiException(StringResolver.GetString(1677262177), ErrorCodes.INVALID_PARAMETER);

            var cert = LocateCertificate(request.CertificateThumbprint);
            // The certificate model is returned even when the user declines.
            var resp = new AuthorizeSignaturesResponse
            {
                Authorized = false,
                Certificate = cert.Certificate.ToModel()
            };

            // hasSpecialLevel becomes true only when the current domain matches the license's
            // homologation patterns. Both dialogs receive its negation.
            bool hasSpecialLevel = false;
            if (CurrentRequest.License != null)
            {
                try
                {
                    // A license that fails to parse is logged and otherwise ignored, which leaves
                    // hasSpecialLevel false.
                    var obj = License.GetInstance(CurrentRequest.License);
                    if (CheckDomain(curRequestDomain, obj.HomologDomains))
                    {
                        hasSpecialLevel = true;
                    }
                }
                catch
                {
                    Util.Log(StringResolver.GetString(1677262122));
                }
            }


            Util.RunInStaThread(() =>
            {
                // Example: a count of 3 shows AuthorizeMultipleSignaturesDialog with 3, while a
                // count of 1 shows AuthorizeSignatureDialog. Either way, only a true dialog result
                // sets Authorized and DontAskAgain.
                if (request.SignatureCount > 1)
                {
                    var dialog = new AuthorizeMultipleSignaturesDialog(curRequestDomain, cert.Certificate.SubjectDisplayName,
                        request.SignatureCount, !hasSpecialLevel);
                    if (dialog.ShowDialogThrowingExceptions() == true)
                    {
                        resp.Authorized = true;
                        resp.DontAskAgain = dialog.DontAskAgain;
                    }
                }
                else
                {
                    var dialog = new AuthorizeSignatureDialog(curRequestDomain, cert.Certificate.SubjectDisplayName,
                        !hasSpecialLevel);
                    if (dialog.ShowDialogThrowingExceptions() == true)
                    {
                        resp.Authorized = true;
                        resp.DontAskAgain = dialog.DontAskAgain;
                    }
                }
            });

            return resp;
        }

        /// <summary>
        /// The command showFolderBrowser
        /// </summary>
        /// <returns></returns>
        [Command(VerifyLicense = true)]
        public virtual ShowFolderBrowserResponse ShowFolderBrowser(ShowFolderBrowserRequest req)
        {
            // Message is required because it becomes the folder dialog's title.
            if (string.IsNullOrEmpty(req.Message))
                throw new WebPkiException(StringResolver.GetString(1677262322), ErrorCodes.INVALID_PARAM_VALUE);

            string explorerPath = null;
            bool userCanceled = false;

            Util.RunInStaThread(() =>
            {
                // WaitDialog.Show hands its own window to chooseWritableDirectory as the owner and
                // returns that method's result. A null result means the user cancelled.
                string selectedExplorerPath = WaitDialog.Show(Language.GetString(Messages.WaitingForInput),
                dialog => chooseWritableDirectory(dialog, req.Message));
                // Cancellation is derived from the path: a null path sets UserCancelled to true.
                userCanceled = selectedExplorerPath == null;
                explorerPath = selectedExplorerPath;
            });


            return new ShowFolderBrowserResponse
            {
                UserCancelled = userCanceled,
                Path = explorerPath
            };
        }

        /// <summary>
        /// The command showFileBrowser
        /// </summary>
        /// <returns></returns>
        [Command(VerifyLicense = true)]
        public virtual ShowFileBrowseResponse ShowFileBrowser(ShowFileBrowseRequest req)
        {
            #region Validate request
            // The dialog title is required; multiselect and filters are optional.
            if (string.IsNullOrEmpty(req.DialogTitle))
            {
                throw new WebPkiException(StringResolver.GetString(1677262218), ErrorCodes.INVALID_PARAM_VALUE);
            }
            #endregion

            List<FileModel> selectedFiles = null;
            Util.RunInStaThread(() =>
            {
                // chooseFile returns null when the dialog was not confirmed, and a list of
                // selected files otherwise.
                selectedFiles = WaitDialog.Show(Language.GetString(Messages.WaitingForInput),
                dialog => chooseFile(dialog, req.DialogTitle, req.Multiselect, req.Filters));
            });

            // A cancelled response carries no Files list.
            if (selectedFiles == null)
            {
                return new ShowFileBrowseResponse
                {
                    UserCancelled = true
                };
            }

            return new ShowFileBrowseResponse
            {
                Files = selectedFiles,
                UserCancelled = false
            };
        }

        /// <summary>
        /// Choose an file for upload.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="dialogTitle"></param>
        /// <param name="multiselect"></param>
        /// <param name="filters"></param>
        /// <returns></returns>
        private List<FileModel> chooseFile(Window owner, string dialogTitle, bool multiselect, List<FileFilterModel> filters)
        {
            List<FileModel> selectedFiles = null;
            string filter = null;

            // Each filter becomes a formatted description/extension pair, and the pairs are joined
            // with a resolved separator into the dialog's Filter string. Null or empty filters
            // leave Filter null, so every file is listed.
            if (filters != null)
            {
                var filterList = filters.ConvertAll<string>(
                    x => string.Format(StringResolver.GetString(1677259810), x.Description, x.Extension)
                );
                if (filterList.ListAny())
                {
                    filter = string.Join(StringResolver.GetString(1677262252), filterList);
                }
            }

            // RestoreDirectory makes the dialog put the process's current directory back after it
            // closes.
            var file = new Microsoft.Win32.OpenFileDialog
            {
                Filter = filter,
                RestoreDirectory = true,
                Title = dialogTitle,
                Multiselect = multiselect
            };

            bool? result = file.ShowDialog();


            // ShowDialog returns a nullable bool, and only true counts as a selection.
            if (result == true)
            {
                // FileNames also holds the single selected file when Multiselect is false, so one
                // loop covers both modes.
                List<string> fileNames = file.FileNames.ToList();
                selectedFiles = new List<FileModel>();

                foreach (var fileName in fileNames)
                {
                    // Name, full path and size are read from disk at selection time.
                    // FileInfo.Length throws if the file has disappeared in the meantime.
                    var fileInfo = new FileInfo(fileName);

                    selectedFiles.Add(new FileModel()
                    {
                        Name = fileInfo.Name,
                        Path = fileInfo.FullName,
                        Length = fileInfo.Length
                    });
                }
            }
            else
            {
                return null;
            }
            
            return selectedFiles;
        }

        /// <summary>
        /// Loops until the user picks a writable folder or cancels. Each rejected pick shows a
        /// warning and reopens a new picker owned by the same window.
        /// </summary>
        private string chooseWritableDirectory(Window owner, string message)
        {
            while (true)
            {
                // AllowNonFileSystemItems lets libraries and links be picked; they are turned into
                // real paths below.
                Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog dialog =
                    new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog()
                    {
                        IsFolderPicker = true
                        , AllowNonFileSystemItems = true
                    };
                dialog.DefaultFileName = string.Empty;
                dialog.Title = message;

                Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult result = dialog.ShowDialog(owner);

                // Any result other than Ok returns null, which the callers treat as a
                // cancellation.
                if (result != Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
                    return null;

                Microsoft.WindowsAPICodePack.Shell.ShellObject folder = dialog.FileAsShellObject;

                string path = null;
                // Resolution order: a file-system folder gives its parsing name, a library gives
                // its default save folder, and a shell link gives its target. Anything else leaves
                // the path null.
                if (folder.IsFileSystemObject)
                    path = folder.ParsingName;
                else if (folder is Microsoft.WindowsAPICodePack.Shell.ShellLibrary)
                    path = ((Microsoft.WindowsAPICodePack.Shell.ShellLibrary)folder).DefaultSaveFolder;
                else if (folder is Microsoft.WindowsAPICodePack.Shell.ShellLink)
                    path = ((Microsoft.WindowsAPICodePack.Shell.ShellLink)folder).TargetLocation;

                // A pick that cannot be resolved shows a warning and restarts the loop.
                if (path == null)
                {
                    MessageBox.Show(owner, Language.GetString(Messages.InvalidSelection), Language.GetString(Messages.Alert), MessageBoxButton.OK, MessageBoxImage.Warning);
                    continue;
                }


                // Whether the folder is writable is tested by creating a file there, not by
                // reading permissions.
                if (isDirectoryWritable(path))
                    return path;

                MessageBox.Show(owner, Language.GetString(Messages.NoWriteAccess), Language.GetString(Messages.Alert), MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        private bool isDirectoryWritable(string path)
        {
            try
            {
                string dir = path;
                // A random GUID name keeps the probe from colliding with existing files.
                string file = Guid.NewGuid().ToString() + StringResolver.GetString(1677262244);

                // DeleteOnClose with a 1-byte buffer creates the file, and the file is removed
                // when the using block closes it.
                using (File.Create(Path.Combine(dir, file), 1, FileOptions.DeleteOnClose))
                { }

                return true;
            }
            catch
            {
                // Any failure, such as a missing folder or denied access, counts as not writable.
                return false;
            }
        }

        /// <summary>
        /// The command "downloadToFolder"
        /// </summary>
        /// <returns></returns>
        [Command(VerifyLicense = true)]
        public virtual DownloadToFolderResponse DownloadToFolder(DownloadToFolderRequest request)
        {
            #region Validate request
            if (string.IsNullOrEmpty(request.Url))
            {
                throw new WebPkiException(StringResolver.GetString(1677261907), ErrorCodes.INVALID_PARAM_VALUE);
            }
            if (string.IsNullOrEmpty(request.FolderPath))
            {
                throw new WebPkiException(StringResolver.GetString(1677261930), ErrorCodes.INVALID_PARAM_VALUE);
            }
            Uri uri = null;
            // Only absolute URLs are accepted; anything else throws INVALID_PARAMETER with the URL
            // appended.
            if (!Uri.TryCreate(request.Url, UriKind.Absolute, out uri))
            {
                throw new WebPkiException(StringResolver.GetString(1677261829) + request.Url, ErrorCodes.INVALID_PARAMETER);
            }
            string folderPath = request.FolderPath;

            // For HTTPS, the TLS flags are added to the process-wide setting before the request is
            // made.
            if (uri.Scheme == Uri.UriSchemeHttps)
            {
                setupTlsProtocolSupport();
            }

            #endregion

            // The HttpManager gets the product display name and a credential store read from
            // Config.AppRegKey.
            HttpManager httpManager = new HttpManager(Config.ProductDisplayName, new RegistryNetworkCredentialStore(Config.AppRegKey, StringResolver.GetString(1677261856)));
            Util.Trace(StringResolver.GetString(1677262027), request.Url);
            // A plain GET; the response body is streamed to disk below.
            var resp = httpManager.PerformRequest(uri, new HttpRequestOptions { Method = HttpMethods.Get });

            string filename;
            //try to use the request filename
            if (!string.IsNullOrEmpty(request.Filename))
            {
                Util.Trace(StringResolver.GetString(1677262070) + request.Filename);
                // An explicit Filename takes priority over anything derived from the response. It
                // is sanitized with a resolved default name and the limit 200.
                filename = PathUtil.SanitizeFilename(request.Filename, StringResolver.GetString(1677261955), 200);
            }
            else
            {
                try
                {
                    // deriveFilename tries Content-Disposition, then the last URL segment, then a
                    // default name, and may append an extension based on the content type.
                    filename = deriveFilename(uri, resp.Headers);
                    filename = PathUtil.SanitizeFilename(filename, StringResolver.GetString(1677261955), 200);
                    string path = Path.Combine(folderPath, filename);
                }
                catch (Exception e)
                {
                    Util.Log(StringResolver.GetString(1677262002) + e);
                    // Any failure while deriving or sanitizing falls back to the resolved default
                    // name.
                    filename = StringResolver.GetString(1677261955);
                }
            }
            Util.Trace(StringResolver.GetString(1677262674), filename);

            // When PathUtil.IsFileExtensionSafe rejects the name, its extension is replaced with a
            // resolved one instead of the download being refused.
            if (!PathUtil.IsFileExtensionSafe(filename))
            {
                Util.Trace(StringResolver.GetString(1677262719));
                filename = Path.ChangeExtension(filename, StringResolver.GetString(1677262649));
            }

            FileInfo file = new FileInfo(Path.Combine(folderPath, filename));
            // Existing files are never overwritten. The resolved template receives the base name,
            // a counter from 1 upward and the extension, for example ("report", 1, ".pdf") and
            // then ("report", 2, ".pdf"), until the name is free.
            if (file.Exists)
            {
                int i = 1;
                // baseName drops the extension; a name without an extension is used whole.
                var baseName = string.IsNullOrEmpty(file.Extension) ? file.Name : file.Name.Substring(0, file.Name.Length - file.Extension.Length);
                do
                {
                    // Each candidate gets a new FileInfo, so Exists is read fresh every round.
                    file = new FileInfo(Path.Combine(folderPath, string.Format(StringResolver.GetString(1677262644), baseName, i++, file.Extension)));
                } while (file.Exists);
            }

            Util.Trace(StringResolver.GetString(1677262811), file.Name);
            Util.Trace(StringResolver.GetString(1677262785));

            using (FileStream stream = file.Create())
            {
                Stream respStream = resp.GetResponseStream();
                // The body is copied in 10240-byte blocks until Read returns 0.
                byte[] buffer = new byte[10240];
                int read = 0;
                while ((read = respStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    stream.Write(buffer, 0, read);
                }
            }
            Util.Trace(StringResolver.GetString(1677262825));
            // Length is read through a new FileInfo because the earlier instance had already
            // cached its state when Exists was read, before the file was written.
            return new DownloadToFolderResponse
            {
                Filename = file.Name,
                Length = (int)new FileInfo(file.FullName).Length
            };
        }


        /// <summary>
        /// Each stage catches and logs its own errors. A name that is still empty falls back to the
        /// resolved default before the extension step.
        /// </summary>
        private static string deriveFilename(Uri uri, System.Net.WebHeaderCollection headers)
        {
            string filename = null;
            try
            {
                //try to derive using the content disposition header
                string contentDisposition = headers[StringResolver.GetString(1677262749)];
                string cdFilename = null;
                if (!string.IsNullOrEmpty(contentDisposition))
                {
                    System.Net.Http.Headers.ContentDispositionHeaderValue dispHeader;
                    // TryParse rejects malformed headers without throwing. The plain filename
                    // parameter is preferred over filename*.
                    if (System.Net.Http.Headers.ContentDispositionHeaderValue.TryParse(contentDisposition, out dispHeader))
                    {
                        cdFilename = dispHeader.FileName ?? dispHeader.FileNameStar;

                        // When the resolved pattern matches, its first capture group replaces the
                        // name. If the header had neither parameter, cdFilename is null,
                        // Regex.Match throws, and the outer catch logs it.
                        var match = System.Text.RegularExpressions.Regex.Match(cdFilename, StringResolver.GetString(1677262779));
                        if (match.Success)
                        {
                            cdFilename = match.Groups[1].Value;
                        }
                    }
                }
                // The header name wins; the URL is used only when the header yielded nothing.
                if (cdFilename != null)
                {
                    filename = cdFilename;
                    Util.Trace(StringResolver.GetString(1677262762), filename);
                }
                //try to derive from URL
                else if (uri.Segments.Length > 1)
                {
                    filename = uri.Segments.Last();
                    Util.Trace(StringResolver.GetString(1677262441), filename);
                }

                // Invalid file-name characters are stripped instead of the name being rejected, so
                // "a:b?.pdf" becomes "ab.pdf". A null filename makes isValidFileName throw, and
                // that exception is caught below.
                if (!isValidFileName(filename))
                {
                    var invalidFileChars = Path.GetInvalidFileNameChars();
                    filename = new string(filename.Where(x => !invalidFileChars.Contains(x)).ToArray());
                    Util.Trace(StringResolver.GetString(1677262390), filename);
                }

            }
            catch (Exception e)
            {
                Util.Log(StringResolver.GetString(1677262571) + e);
            }

            // This covers a null name, a name stripped down to nothing, and any exception above.
            if (string.IsNullOrEmpty(filename))
            {
                Util.Trace(StringResolver.GetString(1677262511));
                filename = StringResolver.GetString(1677261955);
            }

            try
            {
                //try to put the correct extension to the filename based upon content-type header
                var contentType = headers[StringResolver.GetString(1677261182)];
                if (!string.IsNullOrEmpty(contentType))
                {
                    // MimeMapping.GetExtension maps the Content-Type header to an extension. It is
                    // appended only when the name does not already end with it, compared
                    // case-insensitively, so a name already ending in that extension in upper case
                    // is left alone.
                    var extension = MimeMapping.GetExtension(contentType);
                    if (!string.IsNullOrEmpty(extension) &&
                        !filename.EndsWith(extension, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Util.Trace(StringResolver.GetString(1677261165), contentType, extension);
                        filename += extension;
                    }
                }
            }
            catch (Exception e)
            {
                Util.Log(StringResolver.GetString(1677261252) + e);
            }

            return filename;
        }

        /// <summary>
        /// True when no character is in Path.GetInvalidFileNameChars. An empty string counts as
        /// valid.
        /// </summary>
        private static bool isValidFileName(string fileName)
        {
            var invalidFileChars = Path.GetInvalidFileNameChars();
            // A null name throws here, because All needs a sequence.
            return fileName.All(l => !invalidFileChars.Contains(l));
        }


        /// <summary>
        /// The command "openFolder"
        /// </summary>
        /// <returns></returns>
        [Command(VerifyLicense = true)]
        public virtual object OpenFolder(string path)
        {
            // An existing file opens its containing folder and an existing directory opens itself.
            // Anything else is logged and throws INVALID_PATH.
            FileInfo file = new FileInfo(path);
            if (file.Exists)
            {
                // The folder is wrapped in quotes so a path with spaces reaches the launched
                // program as one argument.
                Process.Start(StringResolver.GetString(1677261241), "\"" + file.Directory.FullName + "\"");
            }
            else if (Directory.Exists(path))
            {
                Process.Start(StringResolver.GetString(1677261241), "\"" + path + "\"");
            }
            else
            {
                Util.Log(StringResolver.GetString(1677261228), path);
                throw new WebPkiException(StringResolver.GetString(1677260872), ErrorCodes.INVALID_PATH);
            }
            return true;
        }

        /// <summary>
        /// The command "openFile"
        /// </summary>
        /// <returns></returns>
        [Command(VerifyLicense = true)]
        public virtual object OpenFile(string path)
        {
            FileInfo file = new FileInfo(path);
            // A missing file throws before its extension is looked at.
            if (!file.Exists)
            {
                throw new WebPkiException(StringResolver.GetString(1677260915), ErrorCodes.INVALID_PATH);
            }
            
            // Only the listed extensions are opened through Process.Start with the file path.
            // Every other file falls back to OpenFolder, which shows its folder instead.
            if (FILES_EXTENSIONS_ALLOWED_TO_READ.Contains(file.Extension.ToLower()))
            {
                Process.Start(path);
            }
            else
            {
                Util.Log(StringResolver.GetString(1677260900), path);
                OpenFolder(path);
            }

            return true;
        }

        #endregion

        #region Signature services
        /// <summary>
        /// The command "signCades"
        /// </summary>
        /// <param name="request">The request carrying the sign cades parameters</param>
        /// <returns></returns>
        [Command(VerifyLicense = true, RestrictedToProductLevel = ProductLevels.CertificationAuthority)]
        public virtual SignCadesResponse SignCades(SignCadesRequest request)
        {
            Util.Trace(StringResolver.GetString(1677261021));
            // Checks the request first: exactly one of content or file path, the output mode, the
            // policy's arbitrator needs and that any cosign file exists.
            checkSignCadesRequest(request);

            // The signer
            CadesSigner signer;

            // Get the signer certificate
            var certificate = LocateLocalOrRemoteCertificate(request.CertificateThumbprint, request.RemoteDevice);
            // Get the trust arbitrator to be used for both signing the document
            // and validating it
            var trustArbitrator = getTrustArbitrator(request.TrustArbitrators);

            // Create the policy for the requested policy
            var policyMapper = new WebPkiCadesPolicyMapper(request.Policy, trustArbitrator, request.ClearPolicyTrustArbitrators, true)
            {
                CertificateValidationLevel = request.CertificateValidationLevel
            };

            // Initialize the signer
            signer = new CadesSigner();

            // Get the content to be signed (if supplied)
            var contentToBeSigned = getContent(request.FilePath, request.Content, false);

            // Determine whether we will cosign an existing signature
            byte[] signatureToCoSign = null;
            // Order of sources for the signature to cosign: inline CmsToCosignContent first, then
            // CmsToCosignFilePath. If neither is given, the result is a new signature or an
            // autodetected cosign.
            if (request.CmsToCosignContent != null)
            {
                // User passed the signature as parameter
                signatureToCoSign = request.CmsToCosignContent;
            }
            else if (!string.IsNullOrEmpty(request.CmsToCosignFilePath))
            {
                // User passed the signature file
                if (!new FileInfo(request.CmsToCosignFilePath).Exists)
                {
                    // The file was already checked in checkSignCadesRequest; this repeats the
                    // check right before reading it.
                    throw new WebPkiException(StringResolver.GetString(1677260996), ErrorCodes.INVALID_PARAMETER);
                }
                signatureToCoSign = File.ReadAllBytes(request.CmsToCosignFilePath);
            }

            // No cosign input was given, so the content is either plain data or, with
            // AutoDetectCosign, possibly an existing signature.
            if (signatureToCoSign == null)
            {
                // Cosign not provided, the contentToBeSigned is the data to be signed

                // If we have content to be signed, try to detect whether we have a signature
                // with encapsulated content, since the content to be signed provided might also
                // be the encapsulated content
                if (request.AutoDetectCosign)
                {
                    // With AutoDetectCosign, the content is first offered as a CMS to cosign, and
                    // is cosigned if it parses as one.
                    bool success = false;
                    try
                    {
                        // A false result means the content parsed as a signature without
                        // encapsulated content, which cannot be cosigned from this input and
                        // throws below.
                        success = signer.SetSignatureToCoSign(contentToBeSigned);
                        Util.Trace(StringResolver.GetString(1677260952) + success);
                    }
                    catch
                    {
                        // A parse failure means the content is plain data. A new CadesSigner
                        // replaces the one the failed call used, and success is forced to true so
                        // no error follows.
                        Util.Trace(StringResolver.GetString(1677260980));
                        success = true;
                        signer = new CadesSigner();
                        signer.SetDataToSign(contentToBeSigned);
                    }
                    if (!success)
                    {
                        throw new WebPkiException(Language.GetString(Messages.NoEncapsulatedContent), ErrorCodes.INVALID_PARAM_VALUE);
                    }
                }
                else
                {
                    // Without autodetection the content is always signed as data.
                    signer.SetDataToSign(contentToBeSigned);
                }
            }
            else
            {
                // Cosign provided, first try to cosign the given signature assuming the (optional) 
                // data File/Content is the encapsulated content of the signature
                Util.Trace(StringResolver.GetString(1677261636));
                // A false result means the given signature has no encapsulated content. The
                // separate data then becomes the content to sign, so it is required in this case.
                if (!signer.SetSignatureToCoSign(signatureToCoSign))
                {
                    // The signature to cosign has no encapsulated content, the data
                    // File/Content must be the content to sign
                    if (contentToBeSigned == null)
                    {
                        // A cosign of a detached signature with no data supplied cannot proceed.
                        throw new WebPkiException(Language.GetString(Messages.NoEncapsulatedContent), ErrorCodes.INVALID_PARAM_VALUE);
                    }
                    Util.Trace(StringResolver.GetString(1677261595));
                    signer.SetDataToSign(contentToBeSigned);
                }
            }
            // Set the parameters chosen by the user
            signer.SetSigningCertificate(certificate);
            // The policy mapper also carries the request's trust arbitrators and validation level.
            signer.SetPolicy(policyMapper);
            // Decides whether the signed content is embedded in the resulting CMS.
            signer.SetEncapsulatedContent(request.IncludeEncapsulatedContent);
            // This is null when the request has no timestamp settings; see
            // createTimestampRequester.
            signer.SetTimestampRequester(createTimestampRequester(request));
            signer.SetSigningDescription(request.SigningDescription);


            // If the user asked for no checkings, configure the method to ignore all
            // side validations
            if (request.CertificateValidationLevel == CertificateValidationLevels.None)
            {
                // CertificateValidationLevels.None switches off every certificate check through
                // configureNoValidation.
                signer.SetCertificateValidationConfigurator(configureNoValidation);
            }

            Util.Trace(string.Format(StringResolver.GetString(1677261789), request.Policy, request.CertificateValidationLevel));

            ValidationResults vr = null;
            try
            {
                // A ValidationException becomes an IsValid false response carrying the validation
                // results instead of an error. Any other exception goes on to Execute.
                signer.ComputeSignature();
            }
            catch (ValidationException e)
            {
                vr = e.ValidationResults;
            }
            catch
            {
                throw;
            }

            if (vr != null)
            {
                return new SignCadesResponse
                {
                    IsValid = false,
                    SigningCertificateValidationResults = vr.ToModel()
                };
            }

            // Compute the signature, return it to the user agent
            byte[] signature = signer.GetSignature();

            byte[] returnContent;
            FileModel returnFile;
            // Returns the signature inline, as a buffered stream id, or as a saved file, depending
            // on Output.Mode.
            setSignatureReturnContent(signature, request, StringResolver.GetString(1677260008), out returnContent, out returnFile);
            // Open the generated signature to retrieve data from the signer certificate's
            // signer info
            var sig = CadesSignature.Open(signature);
            // The new CMS is reopened and its last signer read; when cosigning, that is the signer
            // just added.
            var signerInfo = sig.Signers.Last();

            // The digest, signer certificate and signing time all come from the reopened
            // signature, not from the signer object.
            SignCadesResponse response = new SignCadesResponse
            {
                SignatureInfo = new SignatureInfo()
                {
                    File = returnFile,
                    Content = returnContent,
                    MessageDigest = new DigestModel
                    {
                        DigestAlgorithmName = signerInfo.DigestAlgorithm.Name,
                        DigestAlgorithmOid = signerInfo.DigestAlgorithm.Oid,
                        DigestValue = signerInfo.MessageDigest
                    },
                    SignerCertificate = signerInfo.SigningCertificate.ToModel(),
                    SigningTime = signerInfo.SigningTime
                },
                IsValid = true
            };

            return response;
        }


        /// <summary>
        /// The command "signPdf"
        /// </summary>
        /// <param name="request">The request carrying the sign PDF parameters</param>
        /// <returns></returns>
        [Command(VerifyLicense = true, RestrictedToProductLevel = ProductLevels.CertificationAuthority)]
        public virtual SignPdfResponse SignPdf(SignPdfRequest request)
        {
            Util.Trace(StringResolver.GetString(1677261721));
            // Runs the shared request checks plus the PAdES policy arbitrator rule.
            checkSignPdfRequest(request);

            #region Certificate handling
            // Looks in local stores first, then uses RemoteDevice when one is given.
            var certificateInfo = LocateLocalOrRemoteCertificate(request.CertificateThumbprint, request.RemoteDevice);
            var trustArbitrator = getTrustArbitrator(request.TrustArbitrators);

            // Create the policy for the requested policy
            var policyMapper = new WebPkiPadesPolicyMapper(request.Policy, trustArbitrator, request.ClearPolicyTrustArbitrators)
            {
                CertificateValidationLevel = request.CertificateValidationLevel
            };
            #endregion

            #region PdfMarks handling
            byte[] markedFile = null;
            bool marksWritten = false;
            // Marks are written into the PDF before signing. Each mark model is converted with the
            // signing certificate.
            if (request.PdfMarks != null && request.PdfMarks.ListAny())
            {
                byte[] originalFile = getContent(request.FilePath, request.Content);

                Util.Trace(StringResolver.GetString(1677261698));
                var marks = request.PdfMarks.ConvertAll<PdfMark>(
                    (pdfMarkModel) => pdfMarkModel.ToEntity(certificateInfo.Certificate));
                Util.Trace(string.Format(StringResolver.GetString(1677261398), marks.Count));

                PdfMarker marker = new PdfMarker();
                // Only an explicit false lets marks go onto an already signed PDF while keeping
                // existing signatures' appearances. With null or true the marker keeps its
                // defaults.
                if (request.BypassMarksIfSigned == false)
                {
                    marker.ThrowIfSignedPdf = false;
                    marker.PreserveSignaturesVisualRepresentation = true;
                }
                try
                {
                    marks.ForEach(mark => marker.AddMark(mark));
                    markedFile = marker.WriteMarksToStream(new MemoryStream(originalFile)).ToArray();
                    marksWritten = true;
                }
                catch (Melsano.Pki.Exceptions.SignedPdfToMarkException e)
                {
                    // With marker defaults, a signed PDF raises SignedPdfToMarkException. When
                    // BypassMarksIfSigned is true the marks are skipped and the unmarked file is
                    // signed; otherwise MARK_TO_SIGNED_PDF is thrown.
                    if (request.BypassMarksIfSigned != true)
                    {
                        throw new WebPkiException(Language.GetString(Messages.SignedPdfToMark), e, ErrorCodes.MARK_TO_SIGNED_PDF);
                    }
                    Util.Trace(StringResolver.GetString(1677261423));
                    // User chose to bypass the marks on signed PDFs, so the exception is ignored
                }
                catch
                {
                    throw;
                }

            }
            // The input is read here when no marks were requested or when marking was bypassed.
            if (!marksWritten)
            {
                // Marks were not written either because they were not given or because the file
                // has a signature and the user chose to bypass these errors instead of throwing
                // an error
                markedFile = getContent(request.FilePath, request.Content);
            }

            #endregion

            PadesSigner signer = new PadesSigner();
            signer.SetSigningCertificate(certificateInfo);
            signer.SetPdfToSign(markedFile);
            signer.SetPolicy(policyMapper);
            signer.SetTimestampRequester(createTimestampRequester(request));
            // Reason, location, signer name and custom field name are passed on as given, null
            // included.
            signer.SetReason(request.Reason);
            signer.SetLocation(request.Location);
            signer.SetSignerName(request.SignerName);
            signer.SetCustomSignatureFieldName(request.CustomSignatureFieldName);

            // Write custom metadata
            if (request.Metadata != null)
            {
                // Each metadata pair is added with its key and value unchanged.
                foreach (var item in request.Metadata)
                {
                    signer.AddMetadata(item.Key, item.Value);
                }
            }

            // The visual representation model is converted with the signing certificate before
            // being set.
            if (request.VisualRepresentation != null)
            {
                // This is the visual representation of the new signature in a signed PDF
                signer.SetVisualRepresentation(request.VisualRepresentation.ToEntity(
                        certificateInfo.Certificate));
            }

            if (request.CertificateValidationLevel == CertificateValidationLevels.None)
            {
                signer.SetCertificateValidationConfigurator(configureNoValidation);
            }

            Util.Trace(string.Format(StringResolver.GetString(1677261789), request.Policy, request.CertificateValidationLevel));

            ValidationResults vr = null;
            try
            {
                // As in SignCades, a ValidationException becomes an IsValid false response and
                // other exceptions propagate.
                signer.ComputeSignature();
            }
            catch (ValidationException e)
            {
                vr = e.ValidationResults;
            }
            catch
            {
                throw;
            }

            if (vr != null)
            {
                return new SignPdfResponse
                {
                    IsValid = false,
                    SigningCertificateValidationResults = vr.ToModel()
                };
            }

            // Get the signed PDF
            byte[] pdf = signer.GetPadesSignature();

            byte[] returnContent;
            FileModel returnFile;
            // The signed PDF goes through the same inline, buffer or file choice.
            setSignatureReturnContent(pdf, request, StringResolver.GetString(1677260029), out returnContent, out returnFile);

            // Open the result file to get the signer's information
            PadesSignature sig = PadesSignature.Open(pdf);
            // The last signer is the one just added. PagesCount comes from the signed PDF.
            var signerInfo = sig.Signers.Last();
            SignPdfResponse response = new SignPdfResponse
            {
                SignatureInfo = new SignatureInfo()
                {
                    File = returnFile,
                    Content = returnContent,
                    MessageDigest = new DigestModel
                    {
                        DigestAlgorithmName = signerInfo.Signer.DigestAlgorithm.Name,
                        DigestAlgorithmOid = signerInfo.Signer.DigestAlgorithm.Oid,
                        DigestValue = signerInfo.Signer.MessageDigest
                    },
                    SignerCertificate = signerInfo.Signer.SigningCertificate.ToModel(),
                    SigningTime = signerInfo.SigningTime
                },
                PagesCount = sig.PagesCount,
                IsValid = true
            };
            return response;
        }

        /// <summary>
        /// The command "signXml"
        /// </summary>
        /// <param name="request">The request carrying the sign XML parameters</param>
        /// <returns></returns>
        [Command(VerifyLicense = true, RestrictedToProductLevel = ProductLevels.CertificationAuthority)]
        public virtual SignXmlResponse SignXml(SignXmlRequest request)
        {
            Util.Trace(StringResolver.GetString(1677261360));

            // Checks the XML policy arbitrator rule, the shared sign request rules, and that
            // element signing names at least one element.
            checkSignXmlRequest(request);

            XmlSigner xmlSigner;
            XmlSigner xmlSignatureVerifier;
            var certificateInfo = LocateLocalOrRemoteCertificate(request.CertificateThumbprint, request.RemoteDevice);

            var trustArbitrator = getTrustArbitrator(request.TrustArbitrators);
            var policyMapper = new WebPkiXmlPolicyMapper(request.Policy, trustArbitrator, request.ClearPolicyTrustArbitrators, true)
            {
                CertificateValidationLevel = request.CertificateValidationLevel
            };

            byte[] signatureValue = null;
            DigestAlgorithmAndValue toSignDigest = null;
            // Because preserveLinebreaksOnEncodingError is true, content that is not Base64 is
            // taken as UTF-8 text instead of being rejected.
            var originalXml = getContent(request.FilePath, request.Content, preserveLinebreaksOnEncodingError: true);

            // Count how many signatures to create. We expect always 1 if signing the entire document,
            // if signing by element we must determine in which elements we will sign.
            var sigCount = 1;
            var toSignElementsIds = new List<string>();
            // Element signing signs each id returned by CommonUtil.GetXmlToSignElementsIds, one
            // signature per element. Full-document signing makes exactly one signature.
            if (request.SignerType == XmlSignedEntityTypes.XmlElement)
            {
                toSignElementsIds = CommonUtil.GetXmlToSignElementsIds(originalXml, request);
                sigCount = toSignElementsIds.Count;
            }

            string signatureElementId;
            int acum;

            // Each pass signs the XML produced by the pass before, so three element ids give a
            // final document carrying three signatures.
            for (acum = 0; acum < sigCount; acum++)
            {
                xmlSigner = null;
                xmlSignatureVerifier = null;
                // A signer and a separate verifier are built on the same XML. The signer only
                // produces the hash to sign, and the verifier assembles and validates the final
                // signature from the value computed outside.
                switch (request.SignerType)
                {
                    case XmlSignedEntityTypes.XmlElement:
                        xmlSigner = new XmlElementSigner();
                        xmlSignatureVerifier = new XmlElementSigner();
                        Util.Trace(StringResolver.GetString(1677261349) + toSignElementsIds[acum]);
                        ((XmlElementSigner)xmlSigner).SetToSignElementId(toSignElementsIds[acum]); //signing non-root element
                        if (request.IdResolutionTable != null)
                        {
                            ((XmlElementSigner)xmlSigner).SetIdResolutionTable(request.IdResolutionTable.ToPki()); //if there's additional resolution tables
                        }
                        break;

                    case XmlSignedEntityTypes.FullXml:
                        xmlSigner = new FullXmlSigner();
                        xmlSignatureVerifier = new FullXmlSigner();
                        break;

                    case XmlSignedEntityTypes.DetachedResource:
                        break;
                }

                xmlSigner.SetXml(originalXml);
                xmlSignatureVerifier.SetXml(originalXml);

                // Each signature gets a resolved prefix plus a new GUID as its element id, unless
                // the request supplies one. A supplied id is used for every pass of the loop.
                signatureElementId = StringResolver.GetString(1677261516) + Guid.NewGuid().ToString();
                if (!String.IsNullOrEmpty(request.SignatureElementId))
                {
                    signatureElementId = request.SignatureElementId;
                }

                // The signature element is placed by XPath, using the request's namespaces and
                // insertion option.
                if (request.SignatureElementLocation != null)
                {
                    //set signature location path if defined externally
                    xmlSigner.SetSignatureElementLocation(
                        request.SignatureElementLocation.XPath,
                        request.Namespaces.ToPki(),
                        request.SignatureElementLocation.InsertionOption);
                }

                xmlSigner.SetSigningCertificate(certificateInfo.Certificate);
                xmlSigner.SetSignatureElementId(signatureElementId);
                xmlSigner.SetPolicy(policyMapper);
                xmlSigner.SetTimestampRequester(createTimestampRequester(request));
                xmlSigner.SetDataObjectFormat(request.SigningDescription);
                if (request.CertificateValidationLevel == CertificateValidationLevels.None)
                {
                    xmlSigner.SetCertificateValidationConfigurator(configureNoValidation);
                    xmlSignatureVerifier.SetCertificateValidationConfigurator(configureNoValidation);
                }

                Util.Trace(string.Format(StringResolver.GetString(1677261789), request.Policy, request.CertificateValidationLevel));

                // Signing is split in steps. The signer returns the hash, the signature algorithm
                // and transferData, and the certificate's key, which may be local, on a token or
                // on a remote device, then signs that hash.
                var toSignHash = xmlSigner.GenerateToSignHash(out SignatureAlgorithm signatureAlgorithm, out byte[] transferData);
                signatureValue = certificateInfo.SignHash(signatureAlgorithm, toSignHash);
                // Kept so MessageDigest can be reported when only one signature is made.
                toSignDigest = new DigestAlgorithmAndValue(signatureAlgorithm.DigestAlgorithm, toSignHash);

                xmlSignatureVerifier.SetPolicy(policyMapper);
                // transferData carries the signer's prepared state to the verifier, which
                // completes the signature with the value computed outside.
                xmlSignatureVerifier.SetPrecomputedSignature(signatureValue, transferData);
                ValidationResults vr = null;
                try
                {
                    // A validation failure returns IsValid false at once, and signatures added in
                    // earlier passes are dropped with it.
                    xmlSignatureVerifier.ComputeSignature();
                }
                catch (ValidationException e)
                {
                    vr = e.ValidationResults;
                }
                catch
                {
                    throw;
                }

                if (vr != null)
                {
                    return new SignXmlResponse
                    {
                        IsValid = false,
                        SigningCertificateValidationResults = vr.ToModel()
                    };
                }

                // The verifier's output becomes the input of the next pass and, in the end, the
                // returned document.
                originalXml = xmlSignatureVerifier.GetSignedXml();
            }


            // Prepare to return signature
            byte[] returnContent;
            FileModel returnFile;
            // The signed XML goes through the same inline, buffer or file choice.
            setSignatureReturnContent(originalXml, request, StringResolver.GetString(1677260007), out returnContent, out returnFile);

            // Create response
            SignXmlResponse ret = new SignXmlResponse
            {
                IsValid = true,
                SignatureInfo = new XmlSignatureInfo()
                {
                    File = returnFile,
                    Content = returnContent,
                    SignerCertificate = certificateInfo.Certificate.ToModel()
                }
            };


            // SigningTime and MessageDigest are filled only for a single signature. The locator
            // picks the signature whose entity type matches and whose value equals the one just
            // computed.
            if (sigCount == 1)
            {
                XmlSignatureLocator locator = new XmlSignatureLocator(originalXml, request.IdResolutionTable.ToPki());
                var xmlSignature = locator.GetSignatures().FirstOrDefault(xsig => xsig.SignedEntityType == request.SignerType
                        && xsig.SignatureValue.ByteArraySequenceEqual(signatureValue));

                ret.SignatureInfo.SigningTime = xmlSignature.SigningTime;
                ret.SignatureInfo.MessageDigest = toSignDigest.ToModel();
            }


            return ret;
        }

        /// <summary>
        /// Sets exactly one output. In ReturnContent mode, returnContent holds the bytes or
        /// returnFile holds a stream id; in every other mode, returnFile describes the saved file.
        /// </summary>
        private void setSignatureReturnContent(byte[] content, SignRequestBase request, string defaultExtension, out byte[] returnContent, out FileModel returnFile)
        {
            returnContent = null;
            returnFile = null;
            if (request.Output.Mode == FileOutputModes.ReturnContent)
            {
                // Example: a 700,000-byte output exceeds 614400, so it is stored under a GUID and
                // only Length and StreamId are returned. A 500,000-byte output comes back inline.
                if (BufferizeContentReturn && content.Length > MAX_BIDIR_BUFFER_SIZE)
                {
                    var streamId = Guid.NewGuid().ToString();
                    bufferizedContents[streamId] = new MemoryStream(content);
                    returnFile = new FileModel { Length = content.Length, StreamId = streamId };
                }
                else
                {
                    returnContent = content;
                }
            }
            else
            {
                // Every other mode writes to disk through saveSignedFile, which may show a save
                // dialog.
                var saveFile = saveSignedFile(request, content, defaultExtension);
                returnFile = new FileModel
                {
                    Name = saveFile.Name,
                    Path = saveFile.FullName,
                    Length = saveFile.Length
                };
            }
        }

        /// <summary>
        /// The command "openCades"
        /// </summary>
        /// <param name="req">The request carrying the open signature parameters</param>
        /// <returns></returns>
        [Command(VerifyLicense = true, RestrictedToProductLevel = ProductLevels.CertificationAuthority)]
        public virtual CadesSignatureModel OpenCades(OpenCadesSignatureRequest req)
        {
            // Checks that exactly one signature source is given, that a signature file exists,
            // and, when validating, the rule on clearing arbitrators.
            checkValidateSignatureRequest(req);

            // The policy's need for trust arbitrators is checked only when validating with a
            // specific policy.
            if (req.Validate)
            {
                // Check if it is ok to assume the index-zero signer to validate signature policy compliance
                if (req.SpecificPolicy != null)
                {
                    checkCadesPolicyArbitratorRequirement(req.SpecificPolicy.Value, req.TrustArbitrators);
                }
            }

            // The signature comes from a file path or from Base64 content. Content that is not
            // Base64 throws CONTENT_ENCODING_ERROR.
            byte[] bcms = getContent(req.SignatureFilePath, req.SignatureContent);

            // Attempt to acquire the original bytes of the document, according to what we
            // were given
            byte[] originalContent = null;
            // The original content is needed only to validate a detached signature. It may come
            // inline or from a file.
            if (req.OriginalContent != null)
            {
                // The original data was given directly as parameter
                originalContent = req.OriginalContent;
            }
            else if (!string.IsNullOrEmpty(req.OriginalFilePath))
            {
                // The original data was given as a file
                if (!new FileInfo(req.OriginalFilePath).Exists)
                {
                    throw new WebPkiException(StringResolver.GetString(1677261560), ErrorCodes.INVALID_PARAMETER);
                }
                originalContent = File.ReadAllBytes(req.OriginalFilePath);
            }

            CadesSignature sig = CadesSignature.Open(bcms);
            CadesSignatureModel response = sig.ToModel();

            if (req.Validate)
            {
                // A detached signature needs the original data to be validated; without it the
                // call throws.
                if (!sig.HasEncapsulatedContent)
                {
                    // Signature has no encapsulated content and we don't have
                    // the original content, it is not legal to call validation
                    // methods that require the signed content
                    if (originalContent == null)
                    {
                        throw new WebPkiException(Language.GetString(Messages.NoEncapsulatedContent), ErrorCodes.INVALID_PARAM_VALUE);
                    }
                    sig.SetExternalData(originalContent);
                }
                var trustArbitrator = getTrustArbitrator(req.TrustArbitrators);
                // The mapper picks each signer's policy from SpecificPolicy or the acceptable
                // list, using the given arbitrators.
                var policyMapper = new WebPkiCadesPolicyMapperBySignerInfo(req.SpecificPolicy, req.AcceptablePolicies,
                    trustArbitrator, req.ClearPolicyTrustArbitrators);
                // All signers are validated against DateReference, and each result pairs a signer
                // with its validation results.
                var signatureValidationResults = sig.ValidateAllSignatures(policyMapper, req.DateReference);
                response.Signers = signatureValidationResults.Select(kvp => kvp.Key.ToModel(kvp.Value)).ToList();
            }
            else
            {
                // Without validation, signers are returned without validation results.
                response.Signers = sig.Signers.ConvertAll(s => s.ToModel());
            }

            // Encapsulated content is returned only when it is requested and actually present.
            if (req.ReturnEncapsulatedContent && sig.HasEncapsulatedContent)
            {
                response.EncapsulatedContent = sig.GetEncapsulatedContent();
            }

            return response;
        }


        /// <summary>
        /// The command "openPades"
        /// </summary>
        /// <param name="request">The request carrying the open signature parameters</param>
        /// <returns></returns>
        [Command(VerifyLicense = true, RestrictedToProductLevel = ProductLevels.CertificationAuthority)]
        public virtual PadesSignatureModel OpenPades(OpenPadesSignatureRequest request)
        {
            checkValidateSignatureRequest(request);

            if (request.Validate)
            {
                // Unlike OpenCades, the arbitrator rule is checked whenever Validate is set.
                checkPadesPolicyArbitratorRequirement(request.SpecificPolicy, request.TrustArbitrators);
            }

            var signedData = getContent(request.SignatureFilePath, request.SignatureContent);

            PadesSignature sig = PadesSignature.Open(signedData);

            PadesSignatureModel response = sig.ToModel();

            // A PDF without signers skips validation, and ConvertAll returns an empty list.
            if (sig.Signers.ListAny() && request.Validate)
            {
                var trustArbitrator = getTrustArbitrator(request.TrustArbitrators);
                WebPkiPadesPolicyMapper policyMapper = new WebPkiPadesPolicyMapper(request.SpecificPolicy, trustArbitrator, request.ClearPolicyTrustArbitrators);

                response.Signers = new List<PadesSignerModel>();
                foreach (var s in sig.Signers)
                {
                    // Each signer is validated on its own, in the order the document lists them.
                    ValidationResults vr = sig.ValidateSignature(s, policyMapper, request.DateReference);
                    response.Signers.Add(s.ToModel(vr));
                }
            }
            else
            {
                response.Signers = sig.Signers.ConvertAll(s => s.ToModel());
            }


            return response;
        }


        /// <summary>
        /// The command "openXmlSignature"
        /// </summary>
        /// <param name="request">The request carrying the open signature parameters</param>
        /// <returns></returns>
        [Command(VerifyLicense = true, RestrictedToProductLevel = ProductLevels.CertificationAuthority)]
        public virtual XmlSignatureModel OpenXmlSignature(OpenXmlSignatureRequest request)
        {
            checkValidateSignatureRequest(request);

            // The true argument is preserveLinebreaksOnEncodingError, so content that is not
            // Base64 is read as UTF-8 XML text.
            var xmlIn = getContent(request.SignatureFilePath, request.SignatureContent, true);
            var locator = new XmlSignatureLocator(xmlIn, request.IdResolutionTable.ToPki());
            // Every signature in the document becomes one signer model.
            var xmlSignatures = locator.GetSignatures();

            if (request.Validate)
            {
                // Check if it is ok to assume the index-zero signer to validate signature policy compliance
                checkXmlPolicyArbitratorRequirement(request.SpecificPolicy, request.TrustArbitrators);

                var trustArbitrator = getTrustArbitrator(request.TrustArbitrators);
                var xmlValidationPolicyMapper = new WebPkiXmlValidationPolicyMapper(
                    request.SpecificPolicy, request.AcceptablePolicies, trustArbitrator, request.ClearPolicyTrustArbitrators);

                // Each signature is validated with the policy mapper at DateReference, and its
                // results are attached to its model.
                return new XmlSignatureModel()
                {
                    Signers = xmlSignatures.ConvertAll<XmlSignerModel>(
                        xmlSig => xmlSig.ToModel(xmlSig.Validate(xmlValidationPolicyMapper, request.DateReference)))
                };
            }
            else
            {
                return new XmlSignatureModel()
                {
                    Signers = xmlSignatures.ConvertAll<XmlSignerModel>(
                        xmlSig => xmlSig.ToModel())
                };
            }
        }

        #endregion

        #region Hardware key management services

        /// <summary>
        /// The command "listTokens"
        /// </summary>
        /// <returns></returns>
        [Command(VerifyLicense = true)]
        public virtual List<TokenModel> ListTokens(ListTokensModel request)
        {
            // At least one PKCS #11 module name is required.
            if (request.Pkcs11Modules == null || !request.Pkcs11Modules.ListAny())
            {
                throw new WebPkiException(StringResolver.GetString(1677261456), ErrorCodes.INVALID_PARAM_VALUE);
            }

            List<TokenModel> tokenModels = new List<TokenModel>();
            foreach (var pkcs11Module in request.Pkcs11Modules)
            {
                // Each module is loaded into its own store with the shared login provider. These
                // stores are not kept in cachedPkcs11Store.
                var tokens = Pkcs11TokenStore.Load(pkcs11Module, getLoginProvider())
                .GetTokens();

                foreach (var token in tokens)
                {
                    var tokenDto = token.ToModel();
                    // Each token model is tagged with the module that listed it.
                    tokenDto.Pkcs11Module = pkcs11Module;
                    tokenModels.Add(tokenDto);
                }
            }
            return tokenModels;
        }

        /// <summary>
        /// The command "readBufferedContent"
        /// </summary>
        /// <returns></returns>
        [Command]
        public virtual ReadBufferedContentResponse ReadBufferedContent(ReadBufferedContentRequest request)
        {
            if (string.IsNullOrEmpty(request.StreamId))
            {
                throw new WebPkiException(StringResolver.GetString(1677261474), ErrorCodes.INVALID_PARAM_VALUE);
            }

            MemoryStream stream = null;
            // An unknown or already finished id throws INVALID_PARAMETER with the id appended.
            if (!bufferizedContents.TryGetValue(request.StreamId, out stream))
            {
                throw new WebPkiException(StringResolver.GetString(1677256057) + request.StreamId, ErrorCodes.INVALID_PARAMETER);
            }

            Util.Trace(string.Format(StringResolver.GetString(1677255955), request.Offset));
            // Offset counts from the start of the stream, so readers pass the total number of
            // bytes received so far.
            stream.Seek(request.Offset, SeekOrigin.Begin);
            // Reads at most 614400 bytes. A 1,000,000-byte stream read at offset 614400 returns
            // 385600 bytes, and read at offset 1,000,000 returns 0.
            byte[] buffer = new byte[MAX_BIDIR_BUFFER_SIZE];
            int bytesRead = stream.Read(buffer, 0, buffer.Length);

            Util.Trace(string.Format(StringResolver.GetString(1677255983), bytesRead));

            // A full buffer is returned as it is, and a short read is cut with Take, so the Buffer
            // length always equals Written.
            return new ReadBufferedContentResponse
            {
                Buffer = bytesRead == buffer.Length ? buffer : buffer.Take(bytesRead).ToArray(),
                Written = bytesRead
            };
        }

        /// <summary>
        /// The command "finishBufferedContent"
        /// </summary>
        /// <returns></returns>
        [Command]
        public virtual FinishBufferedContentResponse FinishBufferedContent(FinishBufferedContentRequest request)
        {
            if (string.IsNullOrEmpty(request.StreamId))
            {
                throw new WebPkiException(StringResolver.GetString(1677261474), ErrorCodes.INVALID_PARAM_VALUE);
            }

            MemoryStream stream = null;
            // An unknown id is ignored, so finishing twice returns the same empty response.
            if (bufferizedContents.TryGetValue(request.StreamId, out stream))
            {
                Util.Trace(StringResolver.GetString(1677256146) + request.StreamId);
                stream.Close();
                bufferizedContents.Remove(request.StreamId);
            }
            return new FinishBufferedContentResponse();
        }

        /// <summary>
        /// The command "readBufferedResponse"
        /// </summary>
        /// <returns></returns>
        [Command]
        public virtual ReadBufferedResponseResponse ReadBufferedResponse(ReadBufferedResponseRequest request)
        {
            if (string.IsNullOrEmpty(request.StreamId))
            {
                throw new WebPkiException(StringResolver.GetString(1677261474), ErrorCodes.INVALID_PARAM_VALUE);
            }

            string response = null;
            if (!bufferedResponses.TryGetValue(request.StreamId, out response))
            {
                throw new WebPkiException(StringResolver.GetString(1677256177) + request.StreamId, ErrorCodes.INVALID_PARAMETER);
            }

            Util.Trace(string.Format(StringResolver.GetString(1677256073), request.Offset));

            // Offsets count characters of the stored string. For a string of 1,000,000 characters
            // at offset 819200, 180800 characters remain and all are returned.
            var remaining = response.Length - request.Offset;
            var length = remaining > MAX_BIDIR_BUFFER_RETURN_SIZE ? MAX_BIDIR_BUFFER_RETURN_SIZE : remaining;
            var chunk = response.Substring(request.Offset, length);

            Util.Trace(string.Format(StringResolver.GetString(1677255983), chunk.Length));

            return new ReadBufferedResponseResponse
            {
                Buffer = chunk
            };

        }

        /// <summary>
        /// The command "finishBufferedResponse"
        /// </summary>
        /// <returns></returns>
        [Command]
        public virtual FinishBufferedContentResponse FinishBufferedResponse(FinishBufferedResponseRequest request)
        {
            if (string.IsNullOrEmpty(request.StreamId))
            {
                throw new WebPkiException(StringResolver.GetString(1677261474), ErrorCodes.INVALID_PARAM_VALUE);
            }

            // Remove returns false for an unknown id, which is then only skipped in the trace.
            if (bufferedResponses.Remove(request.StreamId))
            {
                Util.Trace(StringResolver.GetString(1677255770) + request.StreamId);
            }

            return new FinishBufferedContentResponse();
        }

        /// <summary>
        /// The command "generateSoftwareRsaKeyPair"
        /// </summary>
        /// <returns></returns>
        [Command(VerifyLicense = true, RestrictedToProductLevel = ProductLevels.AuthenticationOnly)]
        public virtual GenerateKeyPairResponse GenerateSoftwareRsaKeyPair(GenerateSoftwareRsaKeyPairRequest request)
        {
            // Create the key
            string keyId = createKeyId();
            // The provider is set up with the new key id, which is returned as PrivateKeyId.
            // Later, getPrivateKey and ImportCertificate look the key up by that same id.
            var provider = Util.GetDefaultRsaProvider(keyId);
            if (request.NonExportableKey)
            {
                // A non-exportable key cannot be saved later as PKCS #12; savePkcs12 throws
                // PRIVATE_KEY_NOT_EXPORTABLE for it.
                provider.Flags |= System.Security.Cryptography.CspProviderFlags.UseNonExportableKey;
            }

            // PersistKeyInCsp keeps the key in its container after this object is gone, so later
            // commands can reopen it by id.
            var csp = new System.Security.Cryptography.RSACryptoServiceProvider(request.KeySize, provider)
            {
                PersistKeyInCsp = true
            };


            // Get the public key
            var publicParameters = csp.ExportParameters(false);

            // Create CSR
            Util.Trace(StringResolver.GetString(1677255806));
            // The CSR takes its subject from the request and its public key from the new pair. Its
            // to-be-signed bytes are hashed with SHA-256, signed with the new key, and attached as
            // a SHA256WithRSA signature.
            var generator = new Melsano.Pki.CsrGenerator()
            {
                Subject = CommonUtil.GenerateX509Name(request.SubjectName)
            };
            generator.SetPublicKeyParameters(publicParameters);
            var toSignBytes = generator.GetToSignBytes();
            Util.Trace(StringResolver.GetString(1677255789));
            // SignHash signs a digest computed beforehand; the OID passed must name the algorithm
            // that produced it, here SHA-256 on both sides.
            var signedBytes = csp.SignHash(Melsano.Pki.DigestAlgorithm.SHA256.ComputeHash(toSignBytes),
                (Melsano.Pki.DigestAlgorithm.SHA256.Oid));
            generator.SetPrecomputedSignature(Melsano.Pki.SignatureAlgorithm.SHA256WithRSA, signedBytes, toSignBytes);

            string csr = generator.Generate(true);

            // Construct return
            return new GenerateKeyPairResponse()
            {
                Csr = csr,
                PrivateKeyId = keyId,

                UserName = Environment.UserName,
                MachineName = Environment.MachineName
            };
        }

        /// <summary>
        /// The command "generateTokenRsaKeyPair"
        /// </summary>
        /// <returns></returns>
        [Command(VerifyLicense = true, RestrictedToProductLevel = ProductLevels.AuthenticationOnly)]
        public virtual GenerateTokenKeyPairResponse GenerateTokenRsaKeyPair(GenerateTokenRsaKeyPairRequest request)
        {
            // Get the PKCS #11 module
            var token = loadAndGetToken(request.Pkcs11Modules, request.TokenSerialNumber);

            // Check if the name is valid (if informed by user)
            if (!string.IsNullOrEmpty(request.SubjectName))
            {
                // The generated name is discarded; the call matters only for the exception it
                // raises on a subject it cannot accept under PrintableStringsOnly.
                NameGenerator.GenerateFromDNString(request.SubjectName, NameGeneratorTypePolicies.PrintableStringsOnly);
            }

            // Use default digest algorithm
            Melsano.Pki.DigestAlgorithm digestAlgorithm = Melsano.Pki.DigestAlgorithm.SHA256;

            // Create key

            Util.Trace(StringResolver.GetString(1677255699));
            // The pair is created on the token under KeyLabel. Its object id becomes PrivateKeyId
            // through formatTokenKeyId.
            var freshKeyPair = token.GenerateRsaKeyPairObject(request.KeySize, request.KeyLabel);
            string keyId = formatTokenKeyId(freshKeyPair.Id);
            Util.Trace(StringResolver.GetString(1677255733) + keyId);

            // Create CSR
            Util.Trace(StringResolver.GetString(1677255806));
            var generator = new Melsano.Pki.CsrGenerator()
            {
                Subject = CommonUtil.GenerateX509Name(request.SubjectName)
            };
            generator.SetPublicKeyParameters(freshKeyPair.PublicParameters);
            var toSignBytes = generator.GetToSignBytes();

            Util.Trace(StringResolver.GetString(1677255789));
            // The CSR is signed on the token with the new key, and both digest and signature
            // algorithm are fixed at SHA-256.
            byte[] signedBytes = token.SignHash(freshKeyPair, digestAlgorithm.ComputeHash(toSignBytes), digestAlgorithm);

            generator.SetPrecomputedSignature(Melsano.Pki.SignatureAlgorithm.SHA256WithRSA, signedBytes, toSignBytes);
            string csr = generator.Generate(true);

            // Construct return
            return new GenerateTokenKeyPairResponse()
            {
                Csr = csr,
                Pkcs11ModuleUsed = token.Library,
                PrivateKeyId = keyId,

                UserName = Environment.UserName,
                MachineName = Environment.MachineName
            };
        }



        /// <summary>
        /// The command "importCertificate"
        /// </summary>
        /// <returns></returns>
        [Command(VerifyLicense = true, RestrictedToProductLevel = ProductLevels.AuthenticationOnly)]
        public virtual ImportSoftwareCertificateResponse ImportCertificate(ImportCertificateRequest request)
        {
            // Stays false unless a PKCS #12 export finishes in one of the two branches below.
            bool pkcs12Saved = false;

            // Decode parameters
            Util.Trace(StringResolver.GetString(1677255882));
            // The certificate is decoded twice: once as a library object for names and PKCS #12,
            // and once as X509Certificate2 for the Windows store.
            var cert = CommonUtil.DecodeCertificate(request.CertificateContent);
            var x509 = new System.Security.Cryptography.X509Certificates.X509Certificate2(cert.EncodedValue);
            var caCerts = CommonUtil.DecodeCertificates(request.CaCertificates);

            // Try import CAs
            importCaCertificatesToSystemStore(caCerts);

            Util.Log(StringResolver.GetString(1677255921));

            // Check if cert is already imported
            var store = new System.Security.Cryptography.X509Certificates.X509Store(
                System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
            // Read-only pass: if the personal store already holds this thumbprint with a private
            // key, the method returns Imported true without adding anything.
            store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
            try
            {
                foreach (var stCert in store.Certificates)
                {
                    // X509Certificate2.Thumbprint is the hex SHA-1 value, compared here as strings
                    // from both certificates.
                    if (stCert.Thumbprint == x509.Thumbprint && stCert.HasPrivateKey)
                    {
                        Util.Log(StringResolver.GetString(1677255808));
                        if (request.SavePkcs12)
                        {
                            try
                            {
                                // An export failure for an already present certificate is logged,
                                // Pkcs12Saved stays false and Imported is still true.
                                savePkcs12(stCert, cert, request.PasswordPolicies, request.PasswordMinLength, caCerts);
                                pkcs12Saved = true;
                            }
                            catch (Exception e)
                            {
                                Util.Log(string.Format(StringResolver.GetString(1677256537), cert.SubjectDisplayName, e));
                            }

                        }
                        return new ImportSoftwareCertificateResponse()
                        {
                            Imported = true,
                            Pkcs12Saved = pkcs12Saved
                        };
                    }
                }
            }
            finally
            {
                // The finally block also closes the store on the early return above.
                store.Close();
            }

            // Import the certificate with the reference private key
            var publicKey = x509.PublicKey.Key as System.Security.Cryptography.RSACryptoServiceProvider;
            // Only public keys exposed as RSACryptoServiceProvider are handled; other key types
            // throw with the type name.
            if (publicKey == null)
                throw new WebPkiException(string.Format(StringResolver.GetString(1677256567), x509.PublicKey.Key?.GetType()), ErrorCodes.UNSUPPORTED_DIGEST_ALGORITHM);

            var publicParams = publicKey.ExportParameters(false);

            // Discover key container
            System.Security.Cryptography.RSACryptoServiceProvider rsa = null;
            bool foundKey = false;
            // Get by id
            if (!string.IsNullOrEmpty(request.PrivateKeyId))
            {
                // First attempt: the container named by PrivateKeyId, accepted only if its public
                // parameters match the certificate's.
                try
                {
                    Util.Log(StringResolver.GetString(1677256462) + request.PrivateKeyId);
                    if (Util.TryGetRsaCapiKey(request.PrivateKeyId, out rsa))
                    {
                        Util.Log(StringResolver.GetString(1677256495) + request.PrivateKeyId);
                        if (CommonUtil.RsaPublicParametersAreEquivalent(rsa.ExportParameters(false), publicParams))
                            foundKey = true;
                        Util.Log(string.Format(StringResolver.GetString(1677256648), foundKey));
                    }
                    else
                    {
                        Util.Log(StringResolver.GetString(1677256685) + request.PrivateKeyId);
                    }
                }
                catch (Exception e)
                {
                    Util.Log(string.Format(StringResolver.GetString(1677256639), e));
                }
            }

            // If it wasnt found, attepmt to get by brute force
            if (!foundKey)
            {
                // Fallback scans the default CAPI provider's key containers, but only those whose
                // name is as long as a createKeyId result. The first container whose public key
                // matches is used.
                try
                {
                    Util.Log(StringResolver.GetString(1677256279));
                    // This new id is used only for its length; its value is never looked up.
                    string keyId = createKeyId();
                    var keys = Melsano.Capi.CapiUtil.ListKeyContainers(Melsano.Capi.CapiProvider.GetDefault());
                    Util.Log(StringResolver.GetString(1677256290));
                    foreach (var key in keys)
                    {
                        // Filter by reasonable id length
                        if (key.Name.Length == keyId.Length)
                        {
                            if (!Util.TryGetRsaCapiKey(key.Name, out rsa))
                            {
                                Util.Trace(StringResolver.GetString(1677256235) + key.Name);
                            }
                            else
                            {
                                // Verify if this is the same
                                if (CommonUtil.RsaPublicParametersAreEquivalent(rsa.ExportParameters(false), publicParams))
                                {
                                    foundKey = true;
                                    break;
                                }
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    Util.Log(string.Format(StringResolver.GetString(1677256399), e));
                }
            }

            // Without a matching key the certificate cannot be paired with a private key. The
            // message includes the requested id and the subject.
            if (!foundKey)
            {
                throw new WebPkiException(StringResolver.GetString(1677256345) + request.PrivateKeyId + StringResolver.GetString(1677256361) + cert.SubjectDisplayName, ErrorCodes.PRIVATE_KEY_NOT_FOUND);
            }

            Util.Log(StringResolver.GetString(1677254993));
            Util.Log(StringResolver.GetString(1677255037));

            bool imported = false;

            // Setting PrivateKey makes the added store entry a certificate that has a private key.
            x509.PrivateKey = rsa;

            store = new System.Security.Cryptography.X509Certificates.X509Store(
                    System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
            // The write pass uses a new store object. Add comes first, then the optional PKCS #12
            // export.
            store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadWrite);
            try
            {

                Util.Log(StringResolver.GetString(1677254934));
                store.Add(x509);
                imported = true;
                Util.Log(StringResolver.GetString(1677255128));


                // If Add succeeds but the export fails, the catch logs it and the response reports
                // Imported true and Pkcs12Saved false.
                if (request.SavePkcs12)
                {
                    savePkcs12(rsa, cert, request.PasswordPolicies, request.PasswordMinLength, caCerts);
                    pkcs12Saved = true;
                }
            }
            catch (Exception e)
            {
                Util.Log(string.Format(StringResolver.GetString(1677255115), cert.SubjectDisplayName, e));
            }
            finally
            {
                store.Close();
                // rsa is disposed on every path, after it was attached to x509.
                rsa.Dispose();
            }

            return new ImportSoftwareCertificateResponse()
            {
                Imported = imported,
                Pkcs12Saved = pkcs12Saved
            };
        }

        /// <summary>
        /// The command "importTokenCertificate"
        /// </summary>
        /// <returns></returns>
        [Command(VerifyLicense = true, RestrictedToProductLevel = ProductLevels.AuthenticationOnly)]
        public virtual ImportTokenCertificateResponse ImportTokenCertificate(ImportTokenCertificateRequest request)
        {
            // Decode parameters
            Util.Trace(StringResolver.GetString(1677255882));
            // The certificate and CA certificates are decoded before the token is touched, so bad
            // input fails without loading any module.
            var cert = CommonUtil.DecodeCertificate(request.CertificateContent);
            var caCerts = CommonUtil.DecodeCertificates(request.CaCertificates);

            // Try import CAs
            importCaCertificatesToSystemStore(caCerts);

            var token = loadAndGetToken(request.Pkcs11Modules, request.TokenSerialNumber);
            token.GetCertificates();
            // The certificate is written to the token under CertificateLabel. The log line uses
            // the subject name when the label is null.
            token.ImportCertificate(cert, request.CertificateLabel);

            Util.Log(StringResolver.GetString(1677255053) + (request.CertificateLabel ?? cert.SubjectDisplayName));

            // CA certificates also go onto the token. A failure there is logged and does not undo
            // the main import.
            if (caCerts != null && caCerts.ListAny())
            {
                // Import CA certificates
                try
                {
                    Util.Log(string.Format(StringResolver.GetString(1677255075), caCerts.Count));
                    token.AddCaCertificates(caCerts);
                }
                catch (Exception e)
                {
                    Util.Log(string.Format(StringResolver.GetString(1677254781), e));
                }
            }
            return new ImportTokenCertificateResponse()
            {
                Imported = true,
                Pkcs11ModuleUsed = token.Library
            };
        }
        #endregion

        #region Mutual Authentication services

        /// <summary>
        /// The command "sendAuthenticatedRequest"
        /// </summary>
        /// <returns></returns>
        [Command(VerifyLicense = true)]
        public virtual HttpResponseModel SendAuthenticatedRequest(AuthenticatedRequestModel request)
        {
            // Find client certificate
            var certInfo = LocateCertificate(request.CertificateThumbprint);

            // Find client certificate in the user store
            var store = new System.Security.Cryptography.X509Certificates.X509Store(
                System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
            // The certificate is looked up a second time in the Windows personal store because the
            // request needs an X509Certificate2 with a private key. The match is the SHA-256 of
            // the raw bytes, the same value as ThumbprintSHA256.
            store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);

            System.Security.Cryptography.X509Certificates.X509Certificate2 clientCert = null;
            foreach (var cert in store.Certificates)
            {
                if (cert.HasPrivateKey && Melsano.Pki.DigestAlgorithm.SHA256.ComputeHash(cert.RawData)
                    .ByteArraySequenceEqual(certInfo.Certificate.ThumbprintSHA256))
                {
                    clientCert = cert;
                    break;
                }
            }
            store.Close();

            // A certificate found only on a PKCS #11 token or a remote device has no match in the
            // Windows store and stops here.
            if (clientCert == null)
            {
                throw new WebPkiException(StringResolver.GetString(1677254715) + certInfo.Certificate.SubjectDisplayName + StringResolver.GetString(1677254689), ErrorCodes.UNSUPPORTED_DIGEST_ALGORITHM);
            }

            // Treat request.Url
            Uri uri = null;
            // A URL starting with the resolved prefix is resolved against a base built from a
            // resolved scheme text plus CurrentRequest.Domain. Anything else must be an absolute
            // URI, or new Uri throws.
            if (request.Url.StartsWith(StringResolver.GetString(1677254899)))
            {
                // Absolute path from local site
                uri = new Uri(new Uri(StringResolver.GetString(1677254891) + CurrentRequest.Domain), request.Url);
            }
            else
            {
                uri = new Uri(request.Url);
            }

            // Only allow https
            if (uri.Scheme != Uri.UriSchemeHttps)
            {
                // Targets that are not HTTPS are refused, including URLs resolved against the
                // requesting domain.
                throw new WebPkiException(StringResolver.GetString(1677254810), ErrorCodes.INVALID_PARAMETER);
            }

            // Compute HttpRequest
            HttpRequestOptions httpOptions = new HttpRequestOptions
            {
                ClientCertificate = clientCert,
                Headers = request.Headers,
                Method = request.Method,
                Timeout = request.Timeout
            };

            // The body is tried as Base64 first. If that fails, it is encoded as text using
            // Util.GetEncoding on the headers, so a text body that happens to be valid Base64 is
            // sent decoded.
            if (!string.IsNullOrEmpty(request.Body))
            {
                try
                {
                    httpOptions.Body = Convert.FromBase64String(request.Body);
                }
                catch
                {
                    httpOptions.Body = Util.GetEncoding(request.Headers).GetBytes(request.Body);
                }
            }

            // TLS flags are always added here, since only HTTPS targets get this far.
            setupTlsProtocolSupport();

            // Do request
            HttpManager httpManager = new HttpManager(Config.ProductDisplayName, new RegistryNetworkCredentialStore(Config.AppRegKey, StringResolver.GetString(1677261856)));
            Util.Trace(string.Format(StringResolver.GetString(1677254833), certInfo.Certificate.SubjectDisplayName, uri));
            var webResponse = httpManager.PerformRequest(uri, httpOptions);

            // Re-package response
            return webResponse.ToModel();
        }

        /// <summary>
        /// The command "encrypt"
        /// </summary>
        /// <returns></returns>
        [Command(VerifyLicense = true)]
        public virtual EncryptResponse Encrypt(EncryptRequest request)
        {
            if (CommonUtil.IsNullOrEmpty(request.Data))
            {
                throw new WebPkiException(StringResolver.GetString(1677255493), ErrorCodes.INVALID_PARAM_VALUE);
            }

            // With a PublicKey, the data is encrypted to that decoded key. Otherwise it uses a
            // private key id or a certificate thumbprint, as Decrypt does.
            var keyPair = string.IsNullOrEmpty(request.PublicKey) ? getEncryptionCsp(request) :
                            CommonUtil.DecodePublicKey(request.PublicKey).GetEncryptionCsp();
            // The encryption parameters are converted once and used for the single Encrypt call.
            var encryptionParameters = CommonUtil.GetEncryptionParameters(request.Parameters);
            var encrypted = keyPair.Encrypt(request.Data, encryptionParameters);
            return new EncryptResponse
            {
                Encrypted = encrypted
            };
        }

        /// <summary>
        /// The command "decrypt"
        /// </summary>
        /// <returns></returns>
        [Command(VerifyLicense = true)]
        public virtual DecryptResponse Decrypt(DecryptRequest request)
        {
            if (CommonUtil.IsNullOrEmpty(request.Data))
            {
                throw new WebPkiException(StringResolver.GetString(1677255493), ErrorCodes.INVALID_PARAM_VALUE);
            }

            var encryptionParameter = CommonUtil.GetEncryptionParameters(request.Parameters);
            // Decryption always needs a private key id or a certificate; there is no path using
            // only a public key.
            var encryptionCsp = getEncryptionCsp(request);
            var decrypted = encryptionCsp.Decrypt(request.Data, encryptionParameter);
            return new DecryptResponse
            {
                Decrypted = decrypted
            };
        }
        #endregion
        #endregion

        #region Programming utilies

        /// <summary>
        /// Adds each TLS flag to the process-wide ServicePointManager setting, so later HTTPS calls
        /// from any code in the process see it.
        /// </summary>
        private void setupTlsProtocolSupport()
        {
            Util.Trace(string.Format(StringResolver.GetString(1677255526), System.Net.ServicePointManager.SecurityProtocol));
            // Enable TLS 1.1 if not enabled yet
            try
            {
                // The test is whether OR-ing the flag would change the value, which means the flag
                // is missing. For example, 3072 | 768 = 3840, which differs from 3072, so 768 is
                // added; a value already at 3840 is left alone.
                if ((int)System.Net.ServicePointManager.SecurityProtocol != (TLS1p1_PROTOCOL_VALUE |
                     (int)System.Net.ServicePointManager.SecurityProtocol))
                {
                    // Each flag is added inside its own try, so a rejected flag is only traced and
                    // the remaining ones are still attempted.
                    System.Net.ServicePointManager.SecurityProtocol |= (System.Net.SecurityProtocolType)TLS1p1_PROTOCOL_VALUE;
                }
            }
            catch (Exception e)
            {
                Util.Trace(string.Format(StringResolver.GetString(1677255480), e));
            }
            // Do the same for TLS 1.2
            try
            {
                if ((int)System.Net.ServicePointManager.SecurityProtocol != (TLS1p2_PROTOCOL_VALUE |
                     (int)System.Net.ServicePointManager.SecurityProtocol))
                {
                    System.Net.ServicePointManager.SecurityProtocol |= (System.Net.SecurityProtocolType)TLS1p2_PROTOCOL_VALUE;
                }
            }
            catch (Exception e)
            {
                Util.Trace(string.Format(StringResolver.GetString(1677255637), e));
            }
            // Same for TLS 1.3
            try
            {
                if ((int)System.Net.ServicePointManager.SecurityProtocol != (TLS1p3_PROTOCOL_VALUE |
                     (int)System.Net.ServicePointManager.SecurityProtocol))
                {
                    System.Net.ServicePointManager.SecurityProtocol |= (System.Net.SecurityProtocolType)TLS1p3_PROTOCOL_VALUE;
                }
            }
            catch (Exception e)
            {
                Util.Trace(string.Format(StringResolver.GetString(1677255654), e));
            }
            // The final combined value is traced for diagnosis.
            Util.Trace(string.Format(StringResolver.GetString(1677255603), System.Net.ServicePointManager.SecurityProtocol));
        }

        private IEncryptionCsp getEncryptionCsp(BaseEncryptionRequest request)
        {
            // PrivateKeyId takes priority over CertificateThumbprint. With neither set,
            // INVALID_PARAM_VALUE is thrown.
            if (!string.IsNullOrEmpty(request.PrivateKeyId))
            {
                // Pkcs11Module is a single string here, so the string overload wraps it in a
                // one-item list.
                return getPrivateKey(request.PrivateKeyId, request.TokenSerialNumber, request.Pkcs11Module).GetEncryptionCsp();
            }
            else if (!CommonUtil.IsNullOrEmpty(request.CertificateThumbprint))
            {
                return LocateCertificate(request.CertificateThumbprint).GetEncryptionCsp();
            }
            else
            {
                throw new WebPkiException(StringResolver.GetString(1677255262), ErrorCodes.INVALID_PARAM_VALUE);
            }
        }


        private void savePkcs12(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, PKCertificate cert,
                                  PasswordPolicies passwordPolicy, int passwordMinLength, IEnumerable<PKCertificate> caCerts = null)
        {
            // Hands the certificate's private key to the overload below, which rejects anything
            // that is not an RSA CSP key.
            System.Security.Cryptography.AsymmetricAlgorithm privateKey = certificate.PrivateKey;
            savePkcs12(privateKey, cert, passwordPolicy, passwordMinLength, caCerts);
        }

        private void savePkcs12(System.Security.Cryptography.AsymmetricAlgorithm privateKey, PKCertificate cert,
                                  PasswordPolicies passwordPolicy, int passwordMinLength, IEnumerable<PKCertificate> caCerts = null)
        {
            Util.Trace(StringResolver.GetString(1677255186), passwordPolicy, passwordMinLength);

            // Only RSACryptoServiceProvider keys can be exported. Other types, or null, throw
            // SAVING_UNSUPPORTED_KEY_TYPE naming the type or a resolved placeholder.
            System.Security.Cryptography.RSACryptoServiceProvider rsa = privateKey as System.Security.Cryptography.RSACryptoServiceProvider;

            if (rsa == null)
            {
                throw new WebPkiException(StringResolver.GetString(1677255383) + (privateKey?.GetType()?.ToString() ?? StringResolver.GetString(1677255413)) + StringResolver.GetString(1677255392),
                    ErrorCodes.SAVING_UNSUPPORTED_KEY_TYPE);
            }

            // Keys created as non-exportable fail here, before any dialog opens.
            if (!rsa.CspKeyContainerInfo.Exportable)
            {
                throw new WebPkiException(StringResolver.GetString(1677255320), ErrorCodes.PRIVATE_KEY_NOT_EXPORTABLE);
            }

            // The password dialog comes before the save dialog. null means the user cancelled,
            // which throws USER_CANCELED_OPERATION with a localized user message.
            string password = setPasswordDialog(passwordPolicy, passwordMinLength);
            if (password == null)
            {
                throw new WebPkiException(StringResolver.GetString(1677258070), ErrorCodes.USER_CANCELED_OPERATION)
                {
                    UserMessage = Language.GetString(Messages.UserCancelled)
                };
            }
            var pkcs12Gen = new Melsano.Pki.Stores.Pkcs12Generator();
            // The key entry is named by the subject display name, and each CA certificate becomes
            // its own entry named by its subject.
            pkcs12Gen.AddKeyEntry(cert.SubjectDisplayName, rsa, cert);

            if (caCerts != null && caCerts.Any())
            {
                foreach (var caCert in caCerts)
                {
                    Util.Log(StringResolver.GetString(1677258107) + caCert.SubjectDisplayName);
                    pkcs12Gen.AddCertificateEntry(caCert.SubjectDisplayName, caCert);
                }
            }

            // The PKCS #12 data is built before a location is chosen, so cancelling the save
            // dialog discards it.
            var pkcs12Data = pkcs12Gen.Generate(password);

            string filter = StringResolver.GetString(1677258009);
            // The suggested file name is the subject, sanitized with a resolved default name and
            // the limit 200.
            string saveFileName = PathUtil.SanitizeFilename(cert.SubjectDisplayName, StringResolver.GetString(1677258032), 200);

            string path = null;
            Util.RunInStaThread(() =>
            {
                path = WaitDialog.Show(Language.GetString(Messages.WaitingForInput),
                    dialog => chooseSaveFile(dialog, StringResolver.GetString(1677259991), filter, saveFileName, StringResolver.GetString(1677259974)));
            });

            // An empty path from the save dialog throws with ErrorCodes.NO_ERROR.
            if (string.IsNullOrEmpty(path))
                throw new WebPkiException(Language.GetString(Messages.InvalidSelection), ErrorCodes.NO_ERROR);

            Util.Log(StringResolver.GetString(1677258021) + path);
            // File.WriteAllBytes replaces any existing file at the chosen path.
            File.WriteAllBytes(path, pkcs12Data);
            Util.Log(StringResolver.GetString(1677258176));
        }

        /// <summary>
        /// Gets the list of user certificates with keys, from PKCS #11 tokens and
        /// from the Windows personal store.
        /// </summary>
        /// <param name="forceReload">Whether to force a cache reload</param>
        /// <returns></returns>
        private List<PKCertificateWithKey> getUserCertificates(bool forceReload = true)
        {
            List<PKCertificateWithKey> certificates = new List<PKCertificateWithKey>();

            // PKCS #11 certificates are gathered first, so when a certificate appears in both
            // places the token entry is kept.
            if (CurrentRequest.Pkcs11Modules != null && CurrentRequest.Pkcs11Modules.ListAny())
            {
                Util.Trace(StringResolver.GetString(1677258229), forceReload);
                // A failed previous load forces a reload even when forceReload is false. The flag
                // is cleared once the load has returned.
                certificates.AddRange(getPkcs11Certificates(forceReload || previousPkcs11LoadHasFailed));
                if (previousPkcs11LoadHasFailed)
                {
                    previousPkcs11LoadHasFailed = false;
                }
                Util.Trace(StringResolver.GetString(1677258164), certificates.Count);
            }

            Util.Trace(StringResolver.GetString(1677257818));
            // The Windows personal store is loaded fresh on every call; only the PKCS #11 store is
            // cached.
            List<PKCertificateWithKey> personal = WindowsCertificateStore.LoadPersonalCurrentUser().GetCertificatesWithKey();

            Util.Trace(StringResolver.GetString(1677258164), personal.Count);

            // Certificate.Equals decides duplicates. The scan is linear, so each personal
            // certificate is compared against everything gathered so far.
            foreach (var cert in personal)
            {
                // Remove duplicates (same certificate already got)
                if (!certificates.Any(c => c.Certificate.Equals(cert.Certificate)))
                {
                    certificates.Add(cert);
                }
            }

            return certificates;
        }

        private void importCaCertificatesToSystemStore(List<PKCertificate> caCerts)
        {
            // Null or empty input does nothing. A failure is logged so the certificate import that
            // called this can go on.
            if (caCerts == null || !caCerts.ListAny())
                return;
            try
            {
                Util.Log(string.Format(StringResolver.GetString(1677257844), caCerts.Count));
                CommonUtil.AddCaCertificatesToStore(caCerts);
            }
            catch (Exception e)
            {
                Util.Log(string.Format(StringResolver.GetString(1677257734), e));
            }
        }

        private List<PKCertificateWithKey> getPkcs11Certificates(bool forceReload)
        {
            // On reload the old store is disposed, which drops token login states. The cached
            // located certificate is cleared along with it.
            if (forceReload == true && cachedPkcs11Store != null)
            {
                // Clear cached login states
                cachedPkcs11Store.Dispose();
                cachedPkcs11Store = null;


                cachedLocateCertificate = null;
            }

            if (cachedPkcs11Store == null)
            {
                // Loads CurrentRequest.Pkcs11Modules. A cached store keeps the modules it was
                // loaded with until the next reload.
                cachedPkcs11Store = Pkcs11TokenStore.Load(CurrentRequest.Pkcs11Modules, getLoginProvider());
            }
            // Flattens the keyed certificates of every token in the store into one list.
            return cachedPkcs11Store.GetTokens()
                .SelectMany(token => token.GetCertificatesWithKey()).ToList();

        }

        internal PKCertificateWithKey LocateLocalOrRemoteCertificate(byte[] certificateThumbprint, RemoteDevice remoteDevice)
        {
            // Looks in local stores first. Without a remote device, the local lookup's exception
            // is rethrown unchanged.
            try
            {
                return LocateCertificate(certificateThumbprint);
            }
            catch
            {
                if (remoteDevice == null) throw;
            }

            // Base64 text is the dictionary key because byte arrays would be compared by
            // reference.
            var thumbprint = Convert.ToBase64String(certificateThumbprint);
            if (!mobileCertificates.ContainsKey(thumbprint))
            {
                // Connect runs once per thumbprint. The client is then held by the
                // MobilePrivateKey stored in the cache.
                Managers.MobileClient mc = new Managers.MobileClient(remoteDevice);
                mc.Connect();

                // Certificate content sent with the device request saves reading the certificate
                // from the device.
                if (remoteDevice.CertificateContent != null)
                {
                    mobileCertificates[thumbprint] = new PKCertificateWithKey(
                        CommonUtil.DecodeCertificate(remoteDevice.CertificateContent),
                        new PKI.MobilePrivateKey(certificateThumbprint, mc));
                }
                else
                {
                    mobileCertificates[thumbprint] = new PKCertificateWithKey(
                        mc.ReadCertificate(certificateThumbprint),
                        new PKI.MobilePrivateKey(certificateThumbprint, mc));
                }
            }

            // Later LocateCertificate calls with this thumbprint get the remote certificate from
            // the cache without enumerating local stores.
            cachedLocateCertificate = mobileCertificates[thumbprint];

            return mobileCertificates[thumbprint];
        }

        private IPrivateKey getPrivateKey(string privateKeyId, string tokenSerialNumber = null, string pkcs11Module = null)
        {
            // A null module gives a null list; otherwise the module becomes a one-item list.
            List<string> pkcs11Modules = pkcs11Module == null ? null : new List<string> { pkcs11Module };
            return getPrivateKey(privateKeyId, tokenSerialNumber, pkcs11Modules);
        }

        private IPrivateKey getPrivateKey(string privateKeyId, string tokenSerialNumber = null, List<string> pkcs11Modules = null)
        {
            if (string.IsNullOrEmpty(privateKeyId))
            {
                throw new WebPkiException(StringResolver.GetString(1677257933), ErrorCodes.INVALID_PARAM_VALUE);
            }

            // Without a serial number the key is a software key, found by id through
            // Util.TryGetRsaPrivateKey.
            if (string.IsNullOrEmpty(tokenSerialNumber))
            {
                Util.Trace(StringResolver.GetString(1677258662) + privateKeyId);
                IPrivateKey rsa = null;
                if (Util.TryGetRsaPrivateKey(privateKeyId, out rsa))
                {
                    return rsa;
                }
                else
                {
                    throw new WebPkiException(StringResolver.GetString(1677257916) + privateKeyId, ErrorCodes.PRIVATE_KEY_NOT_FOUND);
                }
            }
            else
            {
                Util.Trace(StringResolver.GetString(1677258307) + privateKeyId + StringResolver.GetString(1677258520) + tokenSerialNumber + StringResolver.GetString(1677258504));
                var tok = loadAndGetToken(pkcs11Modules, tokenSerialNumber);
                var tokenKeys = tok.GetPrivateKeys();

                // This is 16, the byte length of a GUID. Only token keys with 16-byte ids are
                // compared.
                int idLength = Guid.Empty.ToByteArray().Length;

                foreach (var key in tokenKeys)
                {
                    try
                    {
                        // Both sides are compared as GUIDs. Guid(byte[]) and Guid(string)
                        // round-trip the text formatTokenKeyId produces, and a malformed
                        // privateKeyId throws for each key, is logged, and ends in
                        // PRIVATE_KEY_NOT_FOUND.
                        if (key.Id.Length == idLength && new Guid(key.Id) == new Guid(privateKeyId))
                        {
                            Util.Trace(StringResolver.GetString(1677258577));
                            return Melsano.Pki.Pkcs11.Pkcs11PrivateKey.GetInstance(tok, key, null);
                        }
                    }
                    catch (Exception e)
                    {
                        Util.Log(StringResolver.GetString(1677258496) + privateKeyId + StringResolver.GetString(1677258534) + tokenSerialNumber + StringResolver.GetString(1677258709));
                        var keyId = BitConverter.ToString(key.Id).ToLower().Replace(StringResolver.GetString(1677258701), string.Empty);
                        Util.Log(string.Format(StringResolver.GetString(1677258693), keyId, e));
                    }
                }
                throw new WebPkiException(StringResolver.GetString(1677258651) + tokenSerialNumber + StringResolver.GetString(1677258628) + privateKeyId, ErrorCodes.PRIVATE_KEY_NOT_FOUND);
            }
        }

        private string createKeyId()
        {
            // A new GUID formatted with a resolved specifier. The fixed length of this text is
            // what ImportCertificate filters key containers by.
            return Guid.NewGuid().ToString(StringResolver.GetString(1677258345));
        }

        private string formatTokenKeyId(byte[] keyId)
        {
            // A 16-byte id is rendered through Guid, so getPrivateKey can parse it back; any other
            // id becomes lower-case hex from BitConverter.ToString. Both pass through the same
            // Replace.
            int idLength = Guid.Empty.ToByteArray().Length;
            if (keyId.Length == idLength)
            {
                return new Guid(keyId).ToString().Replace(StringResolver.GetString(1677258701), string.Empty);
            }
            else
            {
                return BitConverter.ToString(keyId).ToLower().Replace(StringResolver.GetString(1677258701), string.Empty);
            }
        }

        /// <summary>
        /// Locates a certificate by its SHA-256 thumbprint and caches the result
        /// </summary>
        /// <param name="certificateThumbprint">The SHA-256 thumbprint of the certificate</param>
        /// <returns>The found certificate as a <see cref="PKCertificateWithKey"/></returns>
        internal PKCertificateWithKey LocateCertificate(byte[] certificateThumbprint)
        {
            // A cache hit needs the same SHA-256 thumbprint as the last located certificate.
            if (cachedLocateCertificate != null &&
                cachedLocateCertificate.Certificate.ThumbprintSHA256.ByteArraySequenceEqual(certificateThumbprint))
            {
                Util.Trace(StringResolver.GetString(1677258337));
                return cachedLocateCertificate;
            }

            // forceReload is false, so the cached PKCS #11 store is reused unless the previous
            // load failed.
            var items = getUserCertificates(false);

            // Takes the first match in getUserCertificates order, so token certificates come
            // before Windows ones.
            var foundCert = items.FirstOrDefault(c => certificateThumbprint.ByteArraySequenceEqual(c.Certificate.ThumbprintSHA256));

            if (foundCert == null)
            {
                throw new WebPkiException(string.Format(StringResolver.GetString(1677258254), Convert.ToBase64String(certificateThumbprint)), ErrorCodes.CERTIFICATE_NOT_FOUND);
            }
            cachedLocateCertificate = foundCert;
            return foundCert;
        }

        private Melsano.Pki.DigestAlgorithm resolveDigestAlgorithm(string name)
        {
            // The name is tried as an OID first and then as an algorithm name, so either form
            // works. Neither matching throws UNSUPPORTED_DIGEST_ALGORITHM with the name appended.
            if (!Melsano.Pki.DigestAlgorithm.TryGetInstanceByOid(name, out var digestAlgorithm))
            {
                if (!Melsano.Pki.DigestAlgorithm.TryGetInstanceByName(name, out digestAlgorithm))
                {
                    throw new WebPkiException(StringResolver.GetString(1677258451) + name, ErrorCodes.UNSUPPORTED_DIGEST_ALGORITHM);
                }
            }
            return digestAlgorithm;
        }

        /// <summary>
        /// Turns off revocation, issuer signature, validity period, root trust and issuer checks.
        /// The signing commands pass it as a delegate when the validation level is None.
        /// </summary>
        public void configureNoValidation(Melsano.Pki.CertificateValidationOptions options)
        {
            options.ValidateRevocationStatus = false;
            options.ValidateIssuerSignature = false;
            options.ValidateValidity = false;
            options.ValidateRootTrust = false;
            options.ValidateIssuer = false;
        }

        private Melsano.Pki.ITrustArbitrator getTrustArbitrator(List<TrustArbitratorModel> rootTrustElements)
        {
            // All requested arbitrators are combined into one LinkedTrustArbitrator. A null list
            // returns it empty.
            var linked = new LinkedTrustArbitrator();
            if (rootTrustElements == null)
            {
                Util.Trace(StringResolver.GetString(1677258480));
                return linked;
            }

            foreach (var element in rootTrustElements)
            {
                if (element.Type == TrustArbitratorTypes.Standard)
                {
                    Util.Trace(string.Format(StringResolver.GetString(1677258386), element.StandardArbitrator));
                    // A standard value not covered by the switch adds nothing and raises no error.
                    switch (element.StandardArbitrator)
                    {
                        case StandardTrustArbitrators.PkiBrazil:
                            linked.Add(Melsano.Pki.TrustArbitrators.PkiBrazil);
                            break;
                        case StandardTrustArbitrators.PkiItaly:
                            linked.Add(Melsano.Pki.TrustArbitrators.PkiItaly);
                            break;
                        case StandardTrustArbitrators.PkiPeru:
                            linked.Add(Melsano.Pki.TrustArbitrators.PkiPeru);
                            break;
                        case StandardTrustArbitrators.Windows:
                            linked.Add(Melsano.Pki.TrustArbitrators.Windows);
                            break;
                    }
                }
                else if (element.Type == TrustArbitratorTypes.TrustedRoot)
                {
                    if (element.TrustedRoot == null || element.TrustedRoot.Length == 0)
                    {
                        throw new WebPkiException(StringResolver.GetString(1677258411) + element.Type, ErrorCodes.INVALID_PARAM_VALUE);
                    }

                    // Verify if it is a trusted roots store or single certificate
                    try
                    {
                        // The TrustedRoot bytes are first tried as a PKCS #7 certificate store. If
                        // that fails they are decoded as a single certificate, and an error from
                        // that decoding propagates.
                        var store = Melsano.Pki.Stores.Pkcs7CertificateStore.Decode(element.TrustedRoot);
                        linked.Add(new TrustedPkcs7Arbitrator(store));
                        // continue skips the single-certificate path once the store has been
                        // added.
                        continue;
                    }
                    catch
                    {
                        // Not a store
                    }

                    // Not a store; treat as single certificate
                    PKCertificate c = CommonUtil.DecodeCertificate(element.TrustedRoot);
                    linked.Add(new Melsano.Pki.TrustedRoots(new[] { c }));
                    Util.Trace(StringResolver.GetString(1677257069) + c.SubjectDisplayName);
                }
                else if (element.Type == TrustArbitratorTypes.Tsl)
                {
                    if (string.IsNullOrEmpty(element.TslUrl))
                    {
                        throw new WebPkiException(StringResolver.GetString(1677256970) + element.Type, ErrorCodes.INVALID_PARAM_VALUE);
                    }

                    if (element.TslRoot == null || element.TslRoot.Length == 0)
                    {
                        throw new WebPkiException(StringResolver.GetString(1677257163) + element.Type, ErrorCodes.INVALID_PARAM_VALUE);
                    }

                    // A TSL arbitrator needs both a URL and a root certificate. A malformed URL
                    // makes new Uri throw.
                    linked.Add(new Melsano.Pki.TrustServiceList(new Uri(element.TslUrl), CommonUtil.DecodeCertificate(element.TslRoot)));
                    Util.Trace(StringResolver.GetString(1677257097) + element.TslUrl);
                }
                else
                {
                    // Any other type throws, so one bad element fails the whole command.
                    throw new WebPkiException(StringResolver.GetString(1677257137) + element.Type, ErrorCodes.INVALID_PARAMETER);
                }
            }
            return linked;
        }

        private FileInfo saveSignedFile(SignRequestBase req, byte[] content, string extension)
        {
            Util.Trace(StringResolver.GetString(1677256778) + req.Output.Mode.ToString());
            string saveFilePath = null;

            // The default name is built from FilePath as base name plus suffix (or a resolved
            // default suffix) plus extension. Inline content leaves it empty.
            var defaultFileName = string.IsNullOrEmpty(req.FilePath) ? string.Empty :
                                                                       getAutoSaveFileName(req.FilePath, extension, req.Output.FileNameSuffix);
            defaultFileName = PathUtil.SanitizeFilename(defaultFileName, string.Empty, 200);

            // SaveInFolder writes next to the source file and AutoSave into Output.FolderPath.
            // Both pick a free name through getNonExistingFilePath.
            if (req.Output.Mode == FileOutputModes.SaveInFolder)
            {
                var origFile = new FileInfo(req.FilePath);
                saveFilePath = Path.Combine(origFile.Directory.FullName, defaultFileName);
                saveFilePath = getNonExistingFilePath(saveFilePath);
            }
            else if (req.Output.Mode == FileOutputModes.AutoSave)
            {
                saveFilePath = Path.Combine(req.Output.FolderPath, defaultFileName);
                saveFilePath = getNonExistingFilePath(saveFilePath);
            }
            else if (req.Output.Mode == FileOutputModes.ShowSaveFileDialog)
            {
                // The dialog filter is a resolved template filled with the extension.
                var saveFilter = string.Format(StringResolver.GetString(1677256813), extension);

                Util.RunInStaThread(() =>
                {
                    saveFilePath = WaitDialog.Show(Language.GetString(Messages.WaitingForInput),
                        dialog => chooseSaveFile(dialog, req.Output.DialogTitle, saveFilter, defaultFileName, extension));
                });

                // A cancelled or empty choice throws a plain Exception carrying the localized
                // text.
                if (string.IsNullOrEmpty(saveFilePath))
                {
                    throw new Exception(Language.GetString(Messages.InvalidSelection));
                }

            }
            else
            {
                throw new WebPkiException(StringResolver.GetString(1677256717) + req.Output.Mode.ToString(), ErrorCodes.INVALID_PARAMETER);
            }

            // Writes the whole content at once. The new FileInfo reports the length after writing.
            File.WriteAllBytes(saveFilePath, content);
            return new FileInfo(saveFilePath);
        }


        private string chooseSaveFile(Window owner, string dialogTitle, string filter, string fileName, string extension = null)
        {
            // The suggested name is sanitized again here with a resolved default and the limit
            // 200.
            fileName = PathUtil.SanitizeFilename(fileName, StringResolver.GetString(1677256745), 200);

            var file = new Microsoft.Win32.SaveFileDialog
            {
                DefaultExt = extension
                ,
                Filter = filter
                ,
                FileName = fileName
                ,
                RestoreDirectory = true
                ,
                Title = dialogTitle
            };

            // Only an explicit true returns the chosen path; otherwise null.
            if (file.ShowDialog() == true)
            {
                return file.FileName;
            }
            return null;
        }

        private string getAutoSaveFileName(string fileName, string signatureFileExtension, string suffix = null)
        {
            // Example: FilePath C:\docs\contract.pdf with suffix "-signed" gives "contract-signed"
            // followed by the extension from the caller. An empty suffix uses the resolved default
            // suffix instead.
            return new FileInfo(fileName).GetFileNameWithoutExtension() +
                (string.IsNullOrEmpty(suffix) ? StringResolver.GetString(1677256740) : suffix) + signatureFileExtension;
        }

        private string getNonExistingFilePath(string proposedFilepath)
        {
            // The counter starts at 1. The proposal itself is returned when no file exists at that
            // path.
            int cnt = 1;

            var saveFilePath = proposedFilepath;
            var actualFile = new FileInfo(proposedFilepath);
            var saveFile = new FileInfo(proposedFilepath);

            while (saveFile.Exists)
            {
                // Uses the same resolved template as DownloadToFolder: name without extension,
                // counter and extension. The count goes up until the path is free.
                saveFilePath = Path.Combine(actualFile.Directory.FullName,
                    string.Format(StringResolver.GetString(1677262644), actualFile.GetFileNameWithoutExtension(), cnt.ToString(), actualFile.Extension));
                saveFile = new FileInfo(saveFilePath);
                cnt++;
            }

            return saveFilePath;
        }

        private void checkPadesPolicyArbitratorRequirement(PadesPolicies policy, List<TrustArbitratorModel> trustArbitrators)
        {
            bool haveArgs = (trustArbitrators != null && trustArbitrators.ListAny());
            // The BrazilAdrTempo PAdES policy needs explicit trust arbitrators.
            if (policy == PadesPolicies.BrazilAdrTempo && !haveArgs)
            {
                throw new WebPkiException(string.Format(StringResolver.GetString(1677256918), policy.ToString()), ErrorCodes.INVALID_PARAM_VALUE);
            }
        }

        private void checkXmlPolicyArbitratorRequirement(XmlPolicies? policy, List<TrustArbitratorModel> trustArbitrators)
        {
            bool haveArgs = (trustArbitrators != null && trustArbitrators.ListAny());
            // policy is nullable, and null passes this check.
            if ((policy == XmlPolicies.BrazilAdrBasica || policy == XmlPolicies.BrazilAdrTempo)
                && (!haveArgs))
            {
                throw new WebPkiException(string.Format(StringResolver.GetString(1677256918), policy.ToString()), ErrorCodes.INVALID_PARAM_VALUE);
            }
        }

        private void checkCadesPolicyArbitratorRequirement(CadesPolicies policy, List<TrustArbitratorModel> trustArbitrators)
        {
            // Both listed CAdES policies need a non-empty arbitrator list.
            if ((policy == CadesPolicies.BrazilAdrBasica || policy == CadesPolicies.BrazilAdrTempo)
                && (trustArbitrators == null || !trustArbitrators.ListAny()))
            {
                throw new WebPkiException(string.Format(StringResolver.GetString(1677256918), policy.ToString()), ErrorCodes.INVALID_PARAM_VALUE);
            }
        }
        private void checkSignXmlRequest(SignXmlRequest request)
        {
            checkXmlPolicyArbitratorRequirement(request.Policy, request.TrustArbitrators);
            checkSignRequest(request);
            switch (request.SignerType)
            {
                case XmlSignedEntityTypes.XmlElement:
                    // Element signing needs at least one way to choose elements: a single id, an
                    // id list, or an XPath.
                    if (string.IsNullOrEmpty(request.ToSignElementId) &&
                           (request.ToSignElementsIds == null || !request.ToSignElementsIds.ListAny()) &&
                           string.IsNullOrEmpty(request.ToSignElementsXPath))
                        throw new WebPkiException(string.Format(StringResolver.GetString(1677256853), StringResolver.GetString(1677257548), StringResolver.GetString(1677257590), StringResolver.GetString(1677257502), XmlSignedEntityTypes.XmlElement)
                            , ErrorCodes.INVALID_PARAM_VALUE);
                    break;
                case XmlSignedEntityTypes.FullXml:
                case XmlSignedEntityTypes.DetachedResource:
                default:
                    break;
            }
        }

        private void checkSignCadesRequest(SignCadesRequest request)
        {
            checkSignRequest(request);

            checkCadesPolicyArbitratorRequirement(request.Policy, request.TrustArbitrators);

            // A cosign file path, when given, must exist at check time.
            if (!string.IsNullOrEmpty(request.CmsToCosignFilePath)
                && !(new FileInfo(request.CmsToCosignFilePath).Exists))
            {
                throw new WebPkiException(StringResolver.GetString(1677257476), ErrorCodes.INVALID_PARAMETER);
            }
        }

        private void checkSignPdfRequest(SignPdfRequest request)
        {
            checkSignRequest(request);
            checkPadesPolicyArbitratorRequirement(request.Policy, request.TrustArbitrators);
        }

        private void checkSignRequest(SignRequestBase req)
        {
            // Exactly one of Content and FilePath must be given; the check below rejects both.
            if (string.IsNullOrEmpty(req.Content) && string.IsNullOrEmpty(req.FilePath))
            {
                throw new WebPkiException(StringResolver.GetString(1677257508), ErrorCodes.INVALID_PARAM_VALUE);
            }

            if (!string.IsNullOrEmpty(req.Content) && !string.IsNullOrEmpty(req.FilePath))
            {
                throw new WebPkiException(StringResolver.GetString(1677257705), ErrorCodes.INVALID_PARAMETER);
            }

            // The file must exist when the check runs.
            if (!string.IsNullOrEmpty(req.FilePath) && !(new FileInfo(req.FilePath)).Exists)
            {
                throw new WebPkiException(StringResolver.GetString(1677257642), ErrorCodes.INVALID_PARAMETER);
            }

            // Only null is rejected here; an empty thumbprint fails later, during lookup.
            if (req.CertificateThumbprint == null)
            {
                throw new WebPkiException(StringResolver.GetString(1677257303), ErrorCodes.INVALID_PARAM_VALUE);
            }

            if (req.Output == null)
                throw new WebPkiException(StringResolver.GetString(1677257245), ErrorCodes.INVALID_PARAM_VALUE);

            // SaveInFolder and AutoSave build the output name from FilePath, so inline content is
            // rejected for them.
            if (req.Output.Mode == FileOutputModes.SaveInFolder
                    || req.Output.Mode == FileOutputModes.AutoSave)
            {
                if (string.IsNullOrEmpty(req.FilePath))
                {
                    throw new WebPkiException(string.Format(StringResolver.GetString(1677257256), req.Output.Mode), ErrorCodes.INVALID_PARAMETER);
                }
                // AutoSave also needs an existing folder.
                if (req.Output.Mode == FileOutputModes.AutoSave)
                {
                    if (string.IsNullOrEmpty(req.Output.FolderPath))
                    {
                        throw new WebPkiException(StringResolver.GetString(1677257363), ErrorCodes.INVALID_PARAM_VALUE);
                    }
                    if (!Directory.Exists(req.Output.FolderPath))
                    {
                        throw new WebPkiException(StringResolver.GetString(1677251967) + req.Output.FolderPath, ErrorCodes.INVALID_PARAMETER);
                    }
                }
            }
            else if (req.Output.Mode != FileOutputModes.ShowSaveFileDialog && req.Output.Mode != FileOutputModes.ReturnContent)
            {
                throw new WebPkiException(StringResolver.GetString(1677251867) + req.Output.Mode.ToString(), ErrorCodes.INVALID_PARAMETER);
            }

            // Clearing the policy's arbitrators requires at least one replacement in
            // TrustArbitrators.
            if (req.ClearPolicyTrustArbitrators && (req.TrustArbitrators == null || !req.TrustArbitrators.ListAny()))
            {
                throw new WebPkiException(StringResolver.GetString(1677251844), ErrorCodes.INVALID_PARAM_VALUE);
            }
        }

        private void checkValidateSignatureRequest(OpenSignatureRequest req)
        {
            // Exactly one signature source is required, and a file source must exist.
            if (string.IsNullOrEmpty(req.SignatureFilePath) && string.IsNullOrEmpty(req.SignatureContent))
            {
                throw new WebPkiException(StringResolver.GetString(1677252068), ErrorCodes.INVALID_PARAM_VALUE);
            }
            if (!string.IsNullOrEmpty(req.SignatureContent) && !string.IsNullOrEmpty(req.SignatureFilePath))
            {
                throw new WebPkiException(StringResolver.GetString(1677251664), ErrorCodes.INVALID_PARAMETER);
            }
            if (!string.IsNullOrEmpty(req.SignatureFilePath) && !(new FileInfo(req.SignatureFilePath)).Exists)
            {
                throw new WebPkiException(StringResolver.GetString(1677251587), ErrorCodes.INVALID_PARAMETER);
            }
            // The rule on clearing arbitrators applies only when validating.
            if (req.Validate)
            {
                if (req.ClearPolicyTrustArbitrators && (req.TrustArbitrators == null || !req.TrustArbitrators.ListAny()))
                {
                    throw new WebPkiException(StringResolver.GetString(1677251844), ErrorCodes.INVALID_PARAM_VALUE);
                }
            }
        }

        private byte[] getContent(string filePath, string contentBase64, bool preserveLinebreaksOnEncodingError = false)
        {
            // A file path wins over content.
            if (!string.IsNullOrEmpty(filePath))
            {
                return File.ReadAllBytes(filePath);
            }
            // We attempt to decode and if it fails we will attempt to encode
            // in utf-8 and hope for the best
            try
            {
                // When Base64 decoding fails and preserveLinebreaksOnEncodingError is false, the
                // call throws CONTENT_ENCODING_ERROR.
                return Convert.FromBase64String(contentBase64);
            }
            catch
            {
                if (preserveLinebreaksOnEncodingError)
                {
                    // The fallback reads the text as UTF-8. Only the XML commands use it.
                    return System.Text.Encoding.UTF8.GetBytes(contentBase64);
                }
                throw new WebPkiException(StringResolver.GetString(1677251618), ErrorCodes.CONTENT_ENCODING_ERROR);
            }
        }
        private TimestampRequester createTimestampRequester(SignRequestBase request)
        {
            // No timestamp settings means no timestamp, so null is returned.
            if (request.TimestampRequester == null)
            {
                return null;
            }
            // Grab the URL
            Uri url = null;
            // The timestamp URL must be absolute.
            if (!Uri.TryCreate(request.TimestampRequester.Url, UriKind.Absolute, out url))
            {
                throw new WebPkiException(StringResolver.GetString(1677251780) + request.TimestampRequester.Url, ErrorCodes.INVALID_PARAMETER);
            }

            if (request.TimestampRequester.Authentication == null)
            {
                return new TimestampRequester(url);
            }

            var auth = request.TimestampRequester.Authentication;
            // None behaves the same as having no authentication. Basic needs a username and
            // password, which may be empty but not null. BearerToken needs a non-empty token.
            // Mutual needs a certificate with a key in the Windows personal store.
            switch (auth.Method)
            {
                case AuthenticationMethods.None:
                    return new TimestampRequester(url);
                case AuthenticationMethods.Basic:
                    if (auth.Username == null || auth.Password == null)
                    {
                        throw new WebPkiException(StringResolver.GetString(1677251816), ErrorCodes.INVALID_PARAM_VALUE);
                    }
                    return new TimestampRequester(url, new System.Net.NetworkCredential(auth.Username, auth.Password));
                case AuthenticationMethods.BearerToken:
                    if (string.IsNullOrEmpty(auth.BearerToken))
                    {
                        throw new WebPkiException(StringResolver.GetString(1677251750), ErrorCodes.INVALID_PARAM_VALUE);
                    }
                    return new TimestampRequester(url, auth.BearerToken);
                case AuthenticationMethods.Mutual:
                    if (auth.CertificateThumbprint == null || auth.CertificateThumbprint.Length == 0)
                    {
                        throw new WebPkiException(StringResolver.GetString(1677252377), ErrorCodes.INVALID_PARAM_VALUE);
                    }
                    // Only the Windows personal store is searched, matched by SHA-256 thumbprint.
                    // Token and remote certificates are not candidates.
                    var certInfo = Melsano.Pki.Stores.WindowsCertificateStore.LoadPersonalCurrentUser()
                           .GetCertificatesWithKey().FirstOrDefault(c => c.Certificate.ThumbprintSHA256.ByteArraySequenceEqual(auth.CertificateThumbprint));
                    if (certInfo == null)
                    {
                        throw new WebPkiException(StringResolver.GetString(1677254715) + Convert.ToBase64String(auth.CertificateThumbprint) + StringResolver.GetString(1677252561), ErrorCodes.CERTIFICATE_NOT_FOUND);
                    }
                    return new TimestampRequester(url, certInfo);
                default:
                    throw new WebPkiException(string.Format(StringResolver.GetString(1677252597), auth.Method), ErrorCodes.INVALID_PARAMETER);
            }
        }

        /**
         * Load and return the tokens of the given P11 modules
         */
        private List<Melsano.Pki.Pkcs11.Pkcs11Token> loadTokens(List<string> pkcs11Modules)
        {
            // At least one module is required.
            if (pkcs11Modules == null || !pkcs11Modules.ListAny())
            {
                throw new WebPkiException(StringResolver.GetString(1677261456), ErrorCodes.INVALID_PARAM_VALUE);
            }

            List<string> moduleList = pkcs11Modules;
            // Uniquely add current request modules
            if (CurrentRequest.Pkcs11Modules != null && CurrentRequest.Pkcs11Modules.ListAny())
            {
                // Adds the current request's modules that are not already listed, so the new store
                // covers both sets.
                moduleList.AddRange(CurrentRequest.Pkcs11Modules.FindAll(
                    (String newMod) => !moduleList.Contains(newMod)
                    ));
            }
            // The previous cached store is disposed and replaced. getPkcs11Certificates then sees
            // this new store as its cache.
            if (cachedPkcs11Store != null) cachedPkcs11Store.Dispose();
            cachedPkcs11Store = Pkcs11TokenStore.Load(moduleList, getLoginProvider());

            return cachedPkcs11Store.GetTokens();
        }

        private Melsano.Pki.Pkcs11.Pkcs11Token loadAndGetToken(List<string> pkcs11Modules, string tokenSerialNumber)
        {
            var tokenSn = tokenSerialNumber;
            var tokens = loadTokens(pkcs11Modules);
            Util.Trace(StringResolver.GetString(1677252486) + tokenSn);
            // Tokens are matched by exact serial-number string; a null serial matches only tokens
            // whose serial is also null.
            var token = tokens.FirstOrDefault(tok => tok.TokenInfo.SerialNumber == tokenSn);
            if (token == null)
            {
                throw new WebPkiException(StringResolver.GetString(1677252523), ErrorCodes.TOKEN_NOT_FOUND);
            }
            Util.Trace(StringResolver.GetString(1677252204));
            return token;
        }

        private P11LoginProvider getLoginProvider()
        {
            // One provider is created on first use and kept for the life of the instance.
            if (p11LoginProvider == null)
            {
                p11LoginProvider = new P11LoginProvider();
            }
            return p11LoginProvider;
        }

        private string setPasswordDialog(PasswordPolicies passwordPolicy, int passwordMinLength)
        {
            string password = null;

            Util.RunInStaThread(() =>
            {
                var dialog = new PasswordDialog(passwordPolicy, passwordMinLength);
                // The password is set only when the dialog returns true and PasswordResult is
                // read; otherwise null is returned.
                if (dialog.ShowDialogThrowingExceptions() == true)
                {
                    if (dialog.DialogResult != true) return;
                    password = dialog.PasswordResult;
                }
            });

            return password;
        }

        private bool isPopUpRequest(string domain)
        {
            // An exact, case-sensitive comparison with two resolved domain strings, with no
            // normalization.
            return domain == StringResolver.GetString(1677252114) || domain == StringResolver.GetString(1677252098);
        }
        #endregion
        #endregion
    }
}
