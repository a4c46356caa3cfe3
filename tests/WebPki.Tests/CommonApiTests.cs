/*
 * Checks the shared add-on protocol from the outside. Command messages from the add-on are
 * deserialized along with their licence, and licences are parsed and their signatures checked.
 * Exceptions are turned into the error model sent back, and relay messages round-trip through AES
 * under a session key. Only the licence helper is shared; each test builds its other inputs
 * itself.
 */
using Melsano.WebPKI.API;
using Melsano.WebPki.CommonApi;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebPki.Tests;

/// <summary>
/// The Web PKI common API (033) shared by the native hosts: the add-on's messages, the domain
/// licence verifier and the error model sent back to the add-on.
/// </summary>
public class CommonApiTests
{
    /// <summary>
    /// Builds a licence object for the given domains. Its signature bytes are not a vendor
    /// signature, so every licence made here must fail VerifySignature.
    /// </summary>
    private static JObject licence(params string[] domains) => JObject.FromObject(new
    {
        format = 2,
        allowedDomains = domains,
        homologDomains = new string[0],
        productLevel = "Pro",
        signature = new byte[256],
    });

    [Fact]
    public void CommandMessageFromTheAddOnCarriesItsLicence()
    {
        // Concatenating the JObject embeds its JSON text as a nested object. The request stays a
        // raw JObject for the command to read.
        var message = JsonConvert.DeserializeObject<CommandMessage>(
            "{\"command\":\"signHash\",\"domain\":\"app.example.com\",\"requestId\":\"r1\",\"keepAlive\":true,\"license\":" + licence("app.example.com") + ",\"request\":{\"hash\":\"AAAA\"}}");
        Assert.Equal("signHash", message.Command);
        Assert.True(message.KeepAlive);
        Assert.IsType<JObject>(message.Request);
        // GetInstance also takes the licence as the JObject carried in the message.
        Assert.Equal(new List<string> { "app.example.com" }, License.GetInstance(message.License).AllowedDomains);
    }

    [Fact]
    public void LicenceNotSignedByTheVendorIsRejected()
    {
        var license = License.GetInstance(licence("app.example.com"));
        Assert.False(license.VerifySignature());
    }

    [Fact]
    public void LicenceThatIsNotBase64IsInvalid()
    {
        // Text that is not Base64 fails while parsing, before any signature check.
        var ex = Assert.Throws<WebPkiException>(() => License.GetInstance("not a licence!"));
        Assert.Equal(ErrorCodes.LicenseInvalid, ex.Code);
    }

    [Fact]
    public void ErrorIsSentWithItsCodeInSnakeCase()
    {
        var model = ExceptionModel.Create(new WebPkiException("cancelled", ErrorCodes.UserCancelled));
        Assert.Equal("cancelled", model.Message);
        Assert.Equal("native", model.Origin);
        Assert.Equal("user_cancelled", model.Code);
        // Exceptions that are not a WebPkiException carry no code and map to undefined.
        Assert.Equal("undefined", ExceptionModel.Create(new InvalidOperationException("x")).Code);
    }

    [Fact]
    public void SensitiveErrorShowsOnlyTheUserMessage()
    {
        // The second text is the detail that stays out of the model; only the user message reaches
        // the add-on.
        var model = ExceptionModel.Create(new SensitiveInformationException("Invalid license", "domain x not in y", ErrorCodes.INVALID_PRODUCT_LICENSE_DOMAIN));
        Assert.Equal("Invalid license", model.Message);
    }

    [Fact]
    public void RelayMessageToTheMobileDeviceIsReadBackWithTheSessionKey()
    {
        var key = new byte[32];
        key[0] = 7;
        var json = JsonConvert.SerializeObject(new CommandMessage { Command = "signHash", RequestId = "r2" });

        var encrypted = Crypto.AesEncryptMessage(json, key);

        // Two encryptions of the same text under one key must differ, so the ciphertext is not
        // deterministic.
        Assert.NotEqual(encrypted, Crypto.AesEncryptMessage(json, key));
        Assert.Equal("r2", JsonConvert.DeserializeObject<CommandMessage>(Crypto.AesDecryptMessage(encrypted, key)).RequestId);
    }

    [Fact]
    public void AlteredRelayMessageIsRejected()
    {
        var key = new byte[32];
        var encrypted = Crypto.AesEncryptMessage("{\"command\":\"signHash\"}", key);
        // Flipping one bit of the last byte must be caught when decrypting, not returned as
        // altered text.
        encrypted[^1] ^= 1;

        var ex = Assert.Throws<WebPkiException>(() => Crypto.AesDecryptMessage(encrypted, key));
        Assert.Equal(ErrorCodes.CommandDecryptError, ex.Code);
    }
}
