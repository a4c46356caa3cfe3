/*
 * Wraps a KMIP server reached over HTTPS with JSON messages. Each public operation builds a
 * request payload through PayloadUtil and wraps it as the only item of a batch. The batch goes
 * into a message carrying protocol version 1.4 and the injected credential, which is posted to
 * /kmip. The JSON reply is rebuilt into a tree of KmipObject items, and the response batch items
 * are extracted and status-checked. Those items are then handed to a typed response payload. All
 * calls share the HttpClient configured in the constructor and the same credential. Raw request
 * and response bodies are logged only when sensitive-data logging is enabled.
 */
using System.Net.Http.Headers;
using System.Text;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Attributes;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Credentials;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Holds no per-call state beyond the injected dependencies, so any number of operations can be
/// issued on one instance, each as a separate HTTP POST.
/// </summary>
public class KryptusKmipClient
{
    /// <summary>
    /// Together with ProtocolVersionMinor, written into the header of every request by
    /// createRequestMessage, so each message declares version 1.4.
    /// </summary>
    private const int ProtocolVersionMajor = 1;
    private const int ProtocolVersionMinor = 4;

    /// <summary>
    /// Read only in the constructor, for Host and Port of the base address.
    /// </summary>
    private readonly IKryptusKmipClientOptions options;
    private readonly ILogger<KryptusKmipClient> logger;
    private readonly IOptions<GeneralConfig> generalConfig;
    /// <summary>
    /// Appended to the authentication list of each new request message, so every operation runs as
    /// this credential.
    /// </summary>
    private readonly Credential credential;
    /// <summary>
    /// Its base address and default headers are changed in the constructor, so this instance is
    /// configured for this server.
    /// </summary>
    private readonly HttpClient httpClient;

    public KryptusKmipClient(
        IKryptusKmipClientOptions options,
        ILogger<KryptusKmipClient> logger,
        IOptions<GeneralConfig> generalConfig,
        HttpClient httpClient,
        Credential credential
    )
    {
        this.options = options;
        this.logger = logger;
        httpClient.BaseAddress = new Uri($"https://{options.Host}:{options.Port}");
        // Sends Cache-Control: no-cache on every request, so intermediaries do not serve a stored
        // KMIP reply.
        httpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true };
        this.generalConfig = generalConfig;
        this.httpClient = httpClient;
        this.credential = credential;
    }

    /// <summary>
    /// Entry point for a whole response body. Json.NET first maps it onto the raw
    /// tag/type/name/value shape, then the recursive overload builds typed items.
    /// </summary>
    private KmipObject deserializeResponse(string json)
        => deserializeResponse(JsonConvert.DeserializeObject<KmipRawObject>(json));

    /// <summary>
    /// Select is deferred, so each child is converted only when the returned sequence is
    /// enumerated. A type error in a nested item surfaces at that point rather than when this
    /// method returns.
    /// </summary>
    private IEnumerable<KmipObject> deserializeResponse(JArray jArray)
        => jArray.Select(i => deserializeResponse(i.ToObject<KmipRawObject>()));

    /// <summary>
    /// Dispatches on the KMIP item type and checks that the CLR type Json.NET produced for Value
    /// matches it, then wraps the value in the matching item class with the same tag and name.
    /// Structures recurse through their JArray children, so a nested reply becomes a tree of the
    /// same item classes.
    /// </summary>
    private KmipObject deserializeResponse(KmipRawObject rawObj)
    {
        var kmipType = KmipUtil.GetKmipType(rawObj);
        var tag = KmipUtil.GetKmipTag(rawObj);
        KmipObject result;
        switch (kmipType)
        {
            case KmipItemTypes.Structure:
                // A structure's value must arrive as a JSON array. Anything else throws a
                // deserialization exception that reports the expected and actual CLR types.
                if (rawObj.Value is not JArray rawObjValueArray)
                    throw new KryptusKmipDeserializationException(kmipType, typeof(JArray), rawObj.Value.GetType());

                result = new KmipStructureItem<KmipObject>(tag, deserializeResponse(rawObjValueArray))
                {
                    Name = rawObj.Name,
                };
                break;
            case KmipItemTypes.Integer:
                // Json.NET stores untyped JSON integers as long, which is why Integer and Interval
                // test for long and not int. A value of 5 arrives as a boxed long 5 and passes.
                if (rawObj.Value is long longValue)
                    result = new KmipIntegerItem(tag, longValue)
                    {
                        Name = rawObj.Name,
                    };
                else
                    throw new KryptusKmipDeserializationException(kmipType, typeof(long), rawObj.Value.GetType());
                break;
            // The enumeration is kept as its string form. No conversion to a C# enum happens here.
            case KmipItemTypes.Enumeration:
                if (rawObj.Value is not string strValue)
                    throw new KryptusKmipDeserializationException(kmipType, typeof(string), rawObj.Value.GetType());

                result = new KmipEnumerationItem(tag, strValue)
                {
                    Name = rawObj.Name,
                };
                break;
            case KmipItemTypes.TextString:
                if (rawObj.Value is not string textStringValue)
                    throw new KryptusKmipDeserializationException(kmipType, typeof(string), rawObj.Value.GetType());

                result = new KmipTextStringItem(tag, textStringValue)
                {
                    Name = rawObj.Name,
                };
                break;
            // Passes only if Json.NET already parsed the text into a DateTime, as its default date
            // handling does for ISO-style strings. A date left as a plain string lands in the
            // exception branch.
            case KmipItemTypes.DateTime:
                if (rawObj.Value is DateTime dateTimeValue)
                {
                    result = new KmipDateTimeItem(tag, dateTimeValue)
                    {
                        Name = rawObj.Name,
                    };
                }
                else
                {
                    throw new KryptusKmipDeserializationException(kmipType, typeof(DateTime), rawObj.Value.GetType());
                }
                break;
            case KmipItemTypes.Boolean:
                if (rawObj.Value is bool booleanValue)
                    result = new KmipBooleanItem(tag, booleanValue)
                    {
                        Name = rawObj.Name,
                    };
                else
                    throw new KryptusKmipDeserializationException(kmipType, typeof(bool), rawObj.Value.GetType());
                break;
            // Big integers stay as strings, so values beyond the range of long are not truncated.
            // Interpreting them is left to KmipBigIntegerItem.
            case KmipItemTypes.BigInteger:
                if (rawObj.Value is not string bigIntStrValue)
                    throw new KryptusKmipDeserializationException(kmipType, typeof(string), rawObj.Value.GetType());

                result = new KmipBigIntegerItem(tag, bigIntStrValue)
                {
                    Name = rawObj.Name,
                };
                break;
            case KmipItemTypes.Interval:
                if (rawObj.Value is long longInterval)
                    result = new KmipIntervalItem(tag, longInterval)
                    {
                        Name = rawObj.Name,
                    };
                else
                    throw new KryptusKmipDeserializationException(kmipType, typeof(long), rawObj.Value.GetType());
                break;
            // The byte string is passed on in its textual JSON form, and KmipByteStringItem
            // receives it unchanged.
            case KmipItemTypes.ByteString:
                if (rawObj.Value is not string strByteString)
                    throw new KryptusKmipDeserializationException(kmipType, typeof(string), rawObj.Value.GetType());

                result = new KmipByteStringItem(tag, strByteString)
                {
                    Name = rawObj.Name,
                };
                break;
            // Any item type outside the cases above stops the whole response from being converted.
            default:
                throw new NotImplementedException($"Deserialization of type {kmipType} isn't implemented");
        }

        return result;
    }

    /// <summary>
    /// Performs the HTTP exchange for an already built message and returns its response batch
    /// items. Set ensureResponseStatusSuccess to false to get failed items back instead of an
    /// exception.
    /// </summary>
    private async Task<List<ResponseBatchItem>> postRequestMessageAsync(
        RequestMessage requestMessage,
        bool ensureResponseStatusSuccess = true,
        CancellationToken cancellationToken = default)
    {
        // Guards against a missing HttpClient before any serialization work is done.
        if (httpClient is null)
            throw new KryptusKmipException("Client wasn't configured. Call ConfigureClient with username and password before using it.");

        // Serialized with Json.NET, so the wire shape is defined by the attributes and property
        // names of RequestMessage and its parts.
        var requestJson = JsonConvert.SerializeObject(requestMessage);
        var httpRequest = new HttpRequestMessage(HttpMethod.Post, "/kmip")
        {
            Content = new StringContent(requestJson, Encoding.UTF8, "application/json"),
        };

        // The request JSON includes the credential from the header and any key material or data in
        // the payload, which is why this output is tied to the sensitive-data flag.
        if (generalConfig.Value.EnableSensitiveDataLogging)
            logger.LogDebug($"Request being sent to '{httpRequest.RequestUri}':\n{requestJson}");

        // The HTTP status code is not inspected. Whatever body comes back is parsed as a KMIP
        // message, so failures show up either as a KMIP result status or as a deserialization
        // exception.
        var response = await httpClient.SendAsync(httpRequest, cancellationToken);
        var responseJson = await response.Content.ReadAsStringAsync();

        if (generalConfig.Value.EnableSensitiveDataLogging)
            logger.LogDebug($"Response received from '{httpRequest.RequestUri}':\n{responseJson}");

        // The reply is first turned into a generic item tree, and KmipUtil then locates the batch
        // items inside that tree.
        var rawResponseObject = deserializeResponse(responseJson);
        var responseBatchItems = KmipUtil.GetBatchItemsFromResponseMessage(rawResponseObject);

        // Every call routed through postPayloadAsync keeps the default of true, so a failing batch
        // item raises an exception before any typed payload is built.
        if (ensureResponseStatusSuccess)
            KmipUtil.EnsureResponseStatusSuccess(responseBatchItems);

        return responseBatchItems;
    }

    /// <summary>
    /// Builds a fresh message each time, so the credential is added exactly once per request. The
    /// order of the given items is kept in the batch.
    /// </summary>
    private RequestMessage createRequestMessage(List<RequestBatchItem> items)
    {
        var result = new RequestMessage();
        result.RequestHeader.ProtocolVersion.Major = ProtocolVersionMajor;
        result.RequestHeader.ProtocolVersion.Minor = ProtocolVersionMinor;
        result.RequestHeader.Authentication.Value.Add(credential);
        result.BatchItems.AddRange(items);

        return result;
    }

    /// <summary>
    /// Every public operation funnels through here with a single-item batch, so each KMIP operation
    /// costs one HTTP round trip.
    /// </summary>
    private async Task<List<ResponseBatchItem>> postPayloadAsync(
        KmipOperations operation,
        RequestPayload payload,
        CancellationToken cancellationToken = default)
    {
        var batchItems = new List<RequestBatchItem>
            {
                new(operation, payload),
            };
        var requestMessage = createRequestMessage(batchItems);
        var result = await postRequestMessageAsync(requestMessage, cancellationToken: cancellationToken);

        return result;
    }

    /// <summary>
    /// Asks the server about the identity behind the current credential. The payload comes from
    /// PayloadUtil rather than being empty.
    /// </summary>
    public async Task<GetRequesterInfoResponsePayload> GetRequesterInfoAsync()
    {
        var payload = PayloadUtil.BuildGetRequesterInfoRequestPayload();
        var responseBatchItems = await postPayloadAsync(KmipOperations.GetRequesterInfo, payload);
        return new GetRequesterInfoResponsePayload(responseBatchItems);
    }

    /// <summary>
    /// Defaults create an ordinary user type without enforced OTP.
    /// </summary>
    public async Task<CreateUserResponsePayload> CreateUserAsync(
        string username,
        KmipUserTypes kmipUserType = KmipUserTypes.User,
        bool enforceOtp = false)
    {
        var payload = PayloadUtil.BuildCreateUserRequestPayload(username, kmipUserType, enforceOtp);
        var responseBatchItems = await postPayloadAsync(KmipOperations.CreateUser, payload);
        return new CreateUserResponsePayload(responseBatchItems);
    }

    public async Task<DeleteUserResponsePayload> DeleteUserAsync(string username, KmipUserTypes kmipUserType = KmipUserTypes.User)
    {
        var payload = PayloadUtil.BuildDeleteUserRequestPayload(username, kmipUserType);
        var responseBatchItems = await postPayloadAsync(KmipOperations.DeleteUser, payload);
        return new DeleteUserResponsePayload(responseBatchItems);
    }

    /// <summary>
    /// Defaults create a 2048-bit RSA pair. The private half may sign and decrypt, and the public
    /// half may verify and encrypt. The two usage masks are combined flag values, so they can be
    /// narrowed or widened independently.
    /// </summary>
    public async Task<CreateKeyPairResponsePayload> CreateKeyPairAsync(
        string privateKeyName,
        string publicKeyName,
        KmipCryptographicUsageMasks privateKeyUsageMask = KmipCryptographicUsageMasks.Sign | KmipCryptographicUsageMasks.Decrypt,
        KmipCryptographicUsageMasks publicKeyUsageMask = KmipCryptographicUsageMasks.Verify | KmipCryptographicUsageMasks.Encrypt,
        KmipCryptographicAlgorithms algorithm = KmipCryptographicAlgorithms.RSA,
        int length = 2048)
    {
        var payload = PayloadUtil.BuildCreateKeyPairRequestPayload(privateKeyName, publicKeyName, privateKeyUsageMask, publicKeyUsageMask, algorithm, length);
        var responseBatchItems = await postPayloadAsync(KmipOperations.CreateKeyPair, payload);
        return new CreateKeyPairResponsePayload(responseBatchItems);
    }

    /// <summary>
    /// Defaults create a 256-bit AES key usable for both encryption and decryption.
    /// </summary>
    public async Task<CreateResponsePayload> CreateKeyAsync(
        string keyName,
        KmipCryptographicUsageMasks keyUsageMask = KmipCryptographicUsageMasks.Encrypt | KmipCryptographicUsageMasks.Decrypt,
        KmipCryptographicAlgorithms algorithm = KmipCryptographicAlgorithms.AES,
        int length = 256)
    {
        var payload = PayloadUtil.BuildCreateKeyRequestPayload(keyName, keyUsageMask, algorithm, length);
        var responseBatchItems = await postPayloadAsync(KmipOperations.Create, payload);
        return new CreateResponsePayload(responseBatchItems);
    }

    /// <summary>
    /// Both old and new passwords travel in the payload, so they appear in the sensitive-data log
    /// when it is enabled.
    /// </summary>
    public async Task<ChangePasswordResponsePayload> ChangePasswordAsync(string oldPassword, string newPassword)
    {
        var payload = PayloadUtil.BuildChangePasswordRequestPayload(oldPassword, newPassword);
        var responseBatchItems = await postPayloadAsync(KmipOperations.ChangePassword, payload);
        return new ChangePasswordResponsePayload(responseBatchItems);
    }

    /// <summary>
    /// This operation takes no request fields, hence the empty payload. GetSessionTimeoutAsync
    /// below works the same way.
    /// </summary>
    public async Task<GetSessionCredentialResponsePayload> GetSessionCredentialAsync()
    {
        var responseBatchItems = await postPayloadAsync(KmipOperations.GetSessionCredential, new EmptyRequestPayload());
        return new GetSessionCredentialResponsePayload(responseBatchItems);
    }

    public async Task<GetSessionTimeoutResponsePayload> GetSessionTimeoutAsync()
    {
        var responseBatchItems = await postPayloadAsync(KmipOperations.GetSessionTimeout, new EmptyRequestPayload());
        return new GetSessionTimeoutResponsePayload(responseBatchItems);
    }

    /// <summary>
    /// Uses the generic Get operation. The requested key format, transparent RSA public key, is
    /// what distinguishes it from GetSecretDataAsync.
    /// </summary>
    public async Task<GetRsaPublicKeyResponsePayload> GetRsaPublicKeyAsync(string uniqueIdentifier)
    {
        var payload = PayloadUtil.BuildGetRequestPayload(uniqueIdentifier, KmipKeyFormatTypes.TransparentRSAPublicKey);
        var responseBatchItems = await postPayloadAsync(KmipOperations.Get, payload);

        return new GetRsaPublicKeyResponsePayload(responseBatchItems);
    }

    /// <summary>
    /// The same Get operation as GetRsaPublicKeyAsync, but asking for the secret data format, so
    /// the reply is parsed as secret data instead.
    /// </summary>
    public async Task<GetSecretDataResponsePayload> GetSecretDataAsync(string uniqueIdentifier)
    {
        var payload = PayloadUtil.BuildGetRequestPayload(uniqueIdentifier, KmipKeyFormatTypes.KnetSecretData);
        var responseBatchItems = await postPayloadAsync(KmipOperations.Get, payload);

        return new GetSecretDataResponsePayload(responseBatchItems);
    }

    /// <summary>
    /// Signs a digest that the caller has already computed. hashingAlgorithm describes that digest
    /// and must match how it was produced, for example a 32-byte SHA-256 value with the defaults.
    /// This is the only operation that forwards a cancellation token to the HTTP call.
    /// </summary>
    public async Task<SignHashResponsePayload> SignHashAsync(
        string keyIdentifier,
        byte[] hash,
        KmipCryptographicAlgorithms cryptographicAlgorithm = KmipCryptographicAlgorithms.RSA,
        KmipHashingAlgorithms hashingAlgorithm = KmipHashingAlgorithms.SHA_256,
        KmipPaddingMethods paddingMethod = KmipPaddingMethods.PKCS1V1_5,
        CancellationToken cancellationToken = default)
    {
        var payload = PayloadUtil.BuildSignHashRequestPayload(keyIdentifier, hash, cryptographicAlgorithm, hashingAlgorithm, paddingMethod);
        var responseBatchItems = await postPayloadAsync(KmipOperations.Sign, payload, cancellationToken: cancellationToken);

        return new SignHashResponsePayload(responseBatchItems);
    }

    /// <summary>
    /// Returns only the list of attributes the object has. GetKeyAttributesAsync fetches values.
    /// </summary>
    public async Task<GetAttributeListResponsePayload> GetAttributeListAsync(string uniqueIdentifier)
    {
        var payload = PayloadUtil.BuildGetAttributeListRequestPayload(uniqueIdentifier);
        var responseBatchItems = await postPayloadAsync(KmipOperations.GetAttributeList, payload);

        return new GetAttributeListResponsePayload(responseBatchItems);
    }

    /// <summary>
    /// Sends a single attribute to change on the identified object.
    /// </summary>
    public async Task<ModifyAttributeResponsePayload> ModifyAttributeAsync(string uniqueIdentifier, KmipAttribute attribute)
    {
        var payload = PayloadUtil.BuildModifyAttributeRequestPayload(uniqueIdentifier, attribute);
        var responseBatchItems = await postPayloadAsync(KmipOperations.ModifyAttribute, payload);

        return new ModifyAttributeResponsePayload(responseBatchItems);
    }

    /// <summary>
    /// Activates the object named by its unique identifier.
    /// </summary>
    public async Task<ActivateResponsePayload> ActivateAsync(string uniqueIdentifier)
    {
        var payload = PayloadUtil.BuildActivateRequestPayload(uniqueIdentifier);
        var responseBatchItems = await postPayloadAsync(KmipOperations.Activate, payload);

        return new ActivateResponsePayload(responseBatchItems);
    }

    /// <summary>
    /// The IV, counter or nonce is optional here and is passed to PayloadUtil as null when omitted.
    /// Defaults are CBC with PKCS5 padding.
    /// </summary>
    public async Task<EncryptResponsePayload> EncryptAsync(
        string keyIdentifier,
        byte[] data,
        byte[]? ivCounterNonce = null,
        KmipBlockCipherModes blockCipherMode = KmipBlockCipherModes.CBC,
        KmipPaddingMethods paddingMethod = KmipPaddingMethods.PKCS5)
    {
        var payload = PayloadUtil.BuildEncryptRequestPayload(keyIdentifier, data, ivCounterNonce, blockCipherMode, paddingMethod);
        var responseBatchItems = await postPayloadAsync(KmipOperations.Encrypt, payload);

        return new EncryptResponsePayload(responseBatchItems);
    }

    /// <summary>
    /// Unlike EncryptAsync the IV is required, and it must be the one used for encryption, with the
    /// same mode and padding.
    /// </summary>
    public async Task<DecryptResponsePayload> DecryptAsync(
        string keyIdentifier,
        byte[] data,
        byte[] ivCounterNonce,
        KmipBlockCipherModes blockCipherMode = KmipBlockCipherModes.CBC,
        KmipPaddingMethods paddingMethod = KmipPaddingMethods.PKCS5)
    {
        var payload = PayloadUtil.BuildDecryptRequestPayload(keyIdentifier, data, ivCounterNonce, blockCipherMode, paddingMethod);
        var responseBatchItems = await postPayloadAsync(KmipOperations.Decrypt, payload);

        return new DecryptResponsePayload(responseBatchItems);
    }

    /// <summary>
    /// Uploads caller-supplied secret bytes under the given name through the Register operation.
    /// </summary>
    public async Task<RegisterResponsePayload> RegisterSecretDataAsync(byte[] data, KmipSecretDataTypes type, string name)
    {
        var payload = PayloadUtil.BuildRegisterSecretDataRequestPayload(data, type, name);
        var responseBatchItems = await postPayloadAsync(KmipOperations.Register, payload);

        return new RegisterResponsePayload(responseBatchItems);
    }

    /// <summary>
    /// Shares the Register operation and response type with RegisterSecretDataAsync. The payload
    /// marks the bytes as an AES key, usable for encryption and decryption by default.
    /// </summary>
    public async Task<RegisterResponsePayload> RegisterAesKeyAsync(
        byte[] data,
        string name,
        KmipCryptographicUsageMasks keyUsageMask = KmipCryptographicUsageMasks.Encrypt | KmipCryptographicUsageMasks.Decrypt)
    {
        var payload = PayloadUtil.BuildRegisterAesKeyRequestPayload(data, name, keyUsageMask);
        var responseBatchItems = await postPayloadAsync(KmipOperations.Register, payload);

        return new RegisterResponsePayload(responseBatchItems);
    }

    /// <summary>
    /// Uses the GetAttributes operation. The attributes requested are whatever PayloadUtil puts
    /// into the payload.
    /// </summary>
    public async Task<GetKeyAttributesResponsePayload> GetKeyAttributesAsync(string uniqueIdentifier)
    {
        var payload = PayloadUtil.BuildGetKeyAttributesRequestPayload(uniqueIdentifier);
        var responseBatchItems = await postPayloadAsync(KmipOperations.GetAttributes, payload);

        return new GetKeyAttributesResponsePayload(responseBatchItems);
    }
}
