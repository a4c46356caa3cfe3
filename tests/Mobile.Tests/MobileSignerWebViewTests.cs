using System.Net;
using Melsano.WebPkiApp.Base;

namespace Mobile.Tests;

// 085's rules of the signer web view: which links are document downloads (allowed MIME types, file
// name from Content-Disposition), which URLs are the trust service's OAuth callback, and how long the
// cookies it loads live.
public class MobileSignerWebViewTests
{
	[Fact]
	public void DocumentDownloadsAndTrustServiceCallbacksAreRecognised()
	{
		using var listener = new HttpListener();
		var baseUrl = $"http://127.0.0.1:{Random.Shared.Next(20000, 60000)}/";
		listener.Prefixes.Add(baseUrl);
		listener.Start();
		var server = Task.Run(async () =>
		{
			for (var i = 0; i < 2; i++)
			{
				var ctx = await listener.GetContextAsync();
				var pdf = ctx.Request.Url.AbsolutePath == "/doc";
				ctx.Response.ContentType = pdf ? "application/pdf; charset=binary" : "text/html";
				if (pdf)
					ctx.Response.AddHeader("Content-Disposition", "attachment; filename=report");
				await ctx.Response.OutputStream.WriteAsync(new byte[] { 37, 80, 68, 70 });
				ctx.Response.Close();
			}
		});

		Assert.True(WebViewUtil.IsDocumentDownload(baseUrl + "doc", out var mimeType, out var fileName));
		Assert.Equal(".pdf", mimeType.Extension);
		Assert.Equal("report.pdf", fileName);
		Assert.False(WebViewUtil.IsDocumentDownload(baseUrl + "page", out mimeType, out _));
		Assert.Null(mimeType);
		server.Wait();

		Assert.True(TrustServiceUtil.IsSignerSetOAuthCookieUri(new Uri("https://signer.example/tsp-callback?STATE=x")));
		Assert.False(TrustServiceUtil.IsSignerSetOAuthCookieUri(new Uri("https://signer.example/tsp-callback?code=x")));
	}

	[Fact]
	public void CookieMaxAgeIsSeconds()
	{
		var cookie = Assert.Single(WebViewUtil.ParseCookies("session=abc; max-age=3600")).ToNet();
		Assert.True(cookie.Expires > DateTime.UtcNow.AddMinutes(59));
	}
}
