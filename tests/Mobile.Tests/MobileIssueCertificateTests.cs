/*
 * Drives the certificate issue view model through a whole issuance against an HttpListener on the
 * loopback address that answers exactly five requests in turn. The server task records each
 * request's path with the session-state header it carried, and gives each response a new state, s0
 * to s4. The final assertion therefore proves that the client sends back the state of an earlier
 * response. The test sets process-wide platform services, a key store and a logger. Being in a
 * named xUnit collection keeps it from running in parallel with the other tests of that
 * collection.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Melsano.CrossPki;
using Melsano.CrossPki.Abstractions;
using Melsano.Pki;
using Melsano.WebPkiApp.ViewModels;
using Melsano.Xam.XLogger;

namespace Mobile.Tests;

// Issuing a certificate on the phone from an Amplia order's secret (the issue QR code), against a fake Amplia
// on this machine: the order's data is shown, a wrong phone code is refused, the right one makes the key pair
// in the phone's key store, and the CSR stops at the PKI SDK's licence.
[Collection("Mobile certificate store")]
public class MobileIssueCertificateTests
{
	/// <summary>
	/// Key store double: it records every requested key size and returns the public half of a fresh
	/// RSA key of that size, always under the id k1.
	/// </summary>
	class TestKeyStore : ICrossKeyStore
	{
		public List<int> Generated = new();
		public MobileKeyPair GenerateRsaKeyPair(int keySize)
		{
			Generated.Add(keySize);
			using var rsa = RSA.Create(keySize);
			return new MobileKeyPair { KeyId = "k1", PublicKey = new RSAPublicKey(rsa.ExportParameters(false)) };
		}
		/// <summary>
		/// Any private-key lookup throws NotSupportedException, whatever the key id.
		/// </summary>
		public IPrivateKey GetPrivateKey(string keyId) => throw new NotSupportedException();
	}

	[Fact]
	public async Task OrderIsShownPhoneIsConfirmedAndIssuingStopsAtTheLicence()
	{
		using var listener = new HttpListener();
		// A port picked at random from 20000 to 59999, since Next excludes its upper bound.
		var baseUrl = $"http://127.0.0.1:{Random.Shared.Next(20000, 60000)}/";
		listener.Prefixes.Add(baseUrl);
		listener.Start();
		var requests = new List<string>();
		var server = Task.Run(async () =>
		{
			// Exactly five requests are served and then the task ends, so awaiting it later waits
			// for all five.
			for (var i = 0; i < 5; i++)
			{
				var ctx = await listener.GetContextAsync();
				var path = ctx.Request.Url.AbsolutePath;
				var body = await new StreamReader(ctx.Request.InputStream).ReadToEndAsync();
				// The header is empty for a request that carried none, which is why the first two
				// expected entries end in a space.
				requests.Add(path + " " + ctx.Request.Headers["X-Issue-Session-State"]);
				ctx.Response.ContentType = "application/json";
				ctx.Response.AddHeader("X-Issue-Session-State", "s" + i);
				// Paths not listed, such as the confirm call, get an empty JSON object.
				// check-confirmation succeeds only when the request body holds 123456.
				var answer = path switch
				{
					"/api/system/info" => "{\"productVersion\":\"4.0.0\"}",
					"/api/v4/issue-procedure" => "{\"success\":true,\"keySize\":2048,\"confirmAttemptsRemaining\":3,\"confirmationMode\":1,\"order\":{\"id\":\"" + Guid.NewGuid() + "\",\"parameters\":{\"format\":\"PkiBrazil\",\"name\":\"Alice\",\"cpf\":\"12345678901\",\"phoneNumber\":\"+5511987654321\"}}}",
					"/api/issue-procedure/check-confirmation" => body.Contains("123456") ? "{\"success\":true}" : "{\"success\":false,\"causedLock\":false}",
					_ => "{}",
				};
				await ctx.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(answer));
				ctx.Response.Close();
			}
		});
		// Process-wide platform services and key store, which other tests in the collection also
		// set.
		Xamarin.Forms.Device.PlatformServices = new MobileComputersTests.TestPlatform();
		var keyStore = new TestKeyStore();
		CrossKeyStore.Current = keyStore;

		var vm = new IssueCertificateViewModel(new Uri(baseUrl), "order-secret");
		await vm.FetchOrder();
		Assert.True(vm.OrderVisible.Value);
		Assert.Equal("Alice", vm.OrderParameters.Value.Name);
		// The eleven CPF digits come back formatted: 12345678901 becomes 123.456.789-01.
		Assert.Equal("123.456.789-01", vm.OrderParameters.Value.Cpf);

		vm.NextStep();
		Assert.True(vm.VerifyPhoneVisible.Value);
		Assert.Contains(vm.OrderParameters.Value.PhoneNumber, vm.CodeVerificationInstructions.Value);
		await vm.ReceiveCode();
		Assert.False(vm.ReceiveCodeVisible.Value);

		// A wrong code gets success false with causedLock false. No key pair is made and the phone
		// step stays visible.
		await vm.ConfirmCodeAsync("000000");
		Assert.Empty(keyStore.Generated);
		Assert.True(vm.VerifyPhoneVisible.Value);

		await vm.ConfirmCodeAsync("123456");
		await server;
		// The single key size comes from the keySize of 2048 in the issue-procedure answer.
		Assert.Equal(new[] { 2048 }, keyStore.Generated);
		Assert.True(vm.IssuingVisible.Value);
		Assert.Null(vm.IssuedCertificate);
		LogItem failure;
		// Last with a predicate throws when no entry matches, so the test also fails if no issuing
		// error was logged.
		lock (Logger.LogsTail)
			failure = Logger.LogsTail.Last(l => l.Message == "Error issuing certificate");
		Assert.Contains("licen", failure.Exception.ToString(), StringComparison.OrdinalIgnoreCase);
		// Tracing the states: system/info and issue-procedure carry none. confirm carries s1 from
		// the issue-procedure reply, and each check-confirmation carries the state of the reply
		// just before it, s2 then s3. The s0 from system/info is never sent back.
		Assert.Equal(new[] { "/api/system/info ", "/api/v4/issue-procedure ", "/api/v2/issue-procedure/confirm s1", "/api/issue-procedure/check-confirmation s2", "/api/issue-procedure/check-confirmation s3" }, requests);
	}
}
