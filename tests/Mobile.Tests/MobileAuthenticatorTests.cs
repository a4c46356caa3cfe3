using System.Net;
using System.Net.Sockets;
using System.Text;
using Melsano.CrossAuthenticator;
using Melsano.CrossAuthenticator.Otp;
using Melsano.CrossAuthenticator.QRCode;
using Melsano.WebPkiApp.ViewModels;

namespace Mobile.Tests;

// 068's authenticator: otpauth:// QR codes -> accounts database (sqlite-net on a temp file) -> TOTP codes.
// One collection: the app opens its databases with table creation racing the first query, so keep these runs apart
// and load SQLite first.
[Collection("Mobile databases")]
public class MobileAuthenticatorTests
{
	static MobileAuthenticatorTests()
	{
		// The accounts database lives under LocalApplicationData: point it at a fresh temp folder.
		var dir = Path.Combine(Path.GetTempPath(), "mobile-auth-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
		new SQLite.SQLiteConnection(":memory:").Dispose();
	}

	// A local server whose HTTP Date header says 2009-02-13 23:31:40 UTC: inside the 30 s step of RFC 6238 test time 1234567890 (the token reads the clock before fetching the offset, so a step start would fall back one step).
	static Uri StartTimeServer()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		_ = Task.Run(async () =>
		{
			while (true)
			{
				using var client = await listener.AcceptTcpClientAsync();
				var stream = client.GetStream();
				await stream.ReadAsync(new byte[4096]);
				var resp = "HTTP/1.1 200 OK\r\nDate: Fri, 13 Feb 2009 23:31:40 GMT\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";
				await stream.WriteAsync(Encoding.ASCII.GetBytes(resp));
			}
		});
		return new Uri($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/");
	}

	[Fact]
	public async Task ScannedAccountsGiveRfc6238Codes()
	{
		ServerTimeProvider.ServerUri = StartTimeServer();
		var qrs = new Dictionary<string, string>
		{
			// RFC 6238 appendix B seeds (ASCII "1234567890" repeated), base32-encoded; expected codes at T=1234567890.
			["otpauth://totp/RFC:sha1?secret=GEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQ&issuer=RFC&digits=8"] = "89005924",
			["otpauth://totp/RFC:sha256?secret=GEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQGEZA&algorithm=SHA256&digits=8"] = "91819424",
			["otpauth://totp/RFC:sha512?secret=GEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQGEZDGNA&algorithm=SHA-512&digits=8"] = "93441116",
		};
		foreach (var qr in qrs.Keys)
			await AccountService.AddAccountAsync(OtpQRCode.Parse(qr));

		var accounts = await AccountService.GetAccountsAsync();
		Assert.Equal(3, accounts.Count);
		foreach (var (qr, expected) in qrs)
		{
			var account = accounts.Single(a => qr.Contains(":" + a.User + "?"));
			Assert.Equal("RFC", account.Issuer);
			var token = await OtpToken.CreateAsync(account);
			Assert.Equal(expected, await token.GetNextCodeAsync());
			var remaining = await token.GetRemainingTimeAsync();
			Assert.InRange(remaining.TotalSeconds, 10, 20);
		}

		await AccountService.RemoveAccountAsync(accounts[0].Id);
		Assert.Equal(2, (await AccountService.GetAccountsAsync()).Count);
	}

	// The accounts page's view model (083) over the same database.
	[Fact]
	public async Task AccountsPageListsAddedAndRemovedAccounts()
	{
		var vm = new AccountsViewModel();
		await vm.AddAccountAsync(OtpQRCode.Parse("otpauth://totp/Page:bob?secret=JBSWY3DPEHPK3PXP&issuer=Page"));
		var item = Assert.Single(vm.Items, i => i.Account.User == "bob");
		Assert.Same(vm, item.ViewModel);
		Assert.False(vm.IsEmpty.Value);
		Assert.False(vm.IsBusy);

		await vm.RemoveAccountAsync(item.Account.Id);
		Assert.DoesNotContain(vm.Items, i => i.Account.User == "bob");
	}

	[Theory]
	[InlineData("https://totp/a?secret=X", OtpQRCodeErrors.BadScheme)]
	[InlineData("otpauth://sotp/a?secret=X", OtpQRCodeErrors.UnknownType)]
	[InlineData("otpauth://totp/Acme:a", OtpQRCodeErrors.MissingParameter)]
	[InlineData("otpauth://totp/Acme:a?secret=X&issuer=Other", OtpQRCodeErrors.MismatchParameters)]
	public void RejectedQrCodesSayWhy(string code, OtpQRCodeErrors error)
	{
		Assert.False(OtpQRCode.TryParse(code, out _, out var ex));
		Assert.Equal(error, Assert.IsType<OtpQRCodeException>(ex).Error);
	}
}
