/*
 * Runs the client's two pending-signature calls against an HttpListener on the loopback address
 * that serves exactly two requests. Any GET gets the pending signature as JSON, and any other
 * method gets status 422 with a validation body. The recorded method and path show that both calls
 * go to the same resource, named by the token.
 */
using System.Net;
using System.Text;
using Melsano.WebPki.MobileSdk.Models;
using Melsano.WebPkiApp.Base.Clients;

namespace Mobile.Tests;

// 085's TelreTo client (the "sign with TelreTo" command's calls) against a fake TelreTo on this machine:
// the pending signature's hash is read, and a 422 validation answer becomes a ValidationException with the errors.
public class MobileTelreToTests
{
	[Fact]
	public async Task PendingSignatureIsReadAndValidationErrorsAreRaised()
	{
		using var listener = new HttpListener();
		var port = Random.Shared.Next(20000, 60000);
		var baseUrl = $"http://127.0.0.1:{port}/";
		listener.Prefixes.Add(baseUrl);
		listener.Start();
		var requests = new List<string>();
		var server = Task.Run(async () =>
		{
			for (var i = 0; i < 2; i++)
			{
				var ctx = await listener.GetContextAsync();
				requests.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath);
				string body;
				if (ctx.Request.HttpMethod == "GET")
				{
					// toSignHash is base64: AQID decodes to the bytes 1, 2, 3 asserted below.
					body = "{\"toSignHash\":\"AQID\",\"digestAlgorithmOid\":\"2.16.840.1.101.3.4.2.1\",\"certificateThumbprint\":\"BAU=\"}";
				}
				else
				{
					// The 422 status together with its validationResults body is what the test
					// expects to surface as a ValidationException.
					ctx.Response.StatusCode = 422;
					body = "{\"code\":\"ValidationError\",\"message\":\"invalid\",\"validationResults\":{\"passedChecks\":[],\"warnings\":[],\"errors\":[{\"type\":0,\"message\":\"Certificate expired\"}]}}";
				}
				var bytes = Encoding.UTF8.GetBytes(body);
				ctx.Response.ContentType = "application/json";
				await ctx.Response.OutputStream.WriteAsync(bytes);
				ctx.Response.Close();
			}
		});

		var pending = await TelreToClient.Instance.GetPendingSignatureCertificate("tok1", baseUrl);
		Assert.Equal(new byte[] { 1, 2, 3 }, pending.ToSignHash);
		Assert.Equal("2.16.840.1.101.3.4.2.1", pending.DigestAlgorithmOid);

		var ex = await Assert.ThrowsAsync<ValidationException>(() => TelreToClient.Instance.PostPendingSignatureCertificate("tok1", new byte[] { 9 }, baseUrl));
		// With a single error in the body, ErrorsSummary is just that error's message.
		Assert.Equal("Certificate expired", ex.ValidationResults.ErrorsSummary);

		// Waiting for the server ensures both requests are recorded before the list is compared.
		await server;
		Assert.Equal(new[] { "GET /Api/PendingSignatures/tok1/Certificate", "POST /Api/PendingSignatures/tok1/Certificate" }, requests);
	}
}
