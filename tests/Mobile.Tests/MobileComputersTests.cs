using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Melsano.WebPkiApp.Base;
using Melsano.WebPkiApp.Base.Database;
using Melsano.WebPkiApp.Base.Models;
using Melsano.WebPkiApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Mobile.Tests;

// 085's paired computers: the sessions a pairing stores in the app database (sqlite-net on a temp file)
// and the computers page items made from them.
// One collection: the app opens its databases with table creation racing the first query, so keep these runs apart
// and load SQLite first.
[Collection("Mobile databases")]
public class MobileComputersTests
{
	// The host's part: Forms platform services (Device.RuntimePlatform picks the database folder).
	internal class TestPlatform : IPlatformServices
	{
		public bool IsInvokeRequired => false;
		public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
		public string RuntimePlatform => "Test";
		public void BeginInvokeOnMainThread(Action action) => action();
		public Ticker CreateTicker() => throw new NotSupportedException();
		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
		public string GetHash(string input) => input;
		public string GetMD5Hash(string input) => input;
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => default;
		public Color GetNamedColor(string name) => Color.Default;
		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
		public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
		public void OpenUriAction(Uri uri) { }
		public void QuitApplication() { }
		public void StartTimer(TimeSpan interval, Func<bool> callback) { }
	}

	static MobileComputersTests()
	{
		var dir = Path.Combine(Path.GetTempPath(), "mobile-computers-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
		new SQLite.SQLiteConnection(":memory:").Dispose();
		Device.PlatformServices = new TestPlatform();
	}

	[Fact]
	public async Task PairedComputerIsStoredAndListed()
	{
		WebPkiAppConnector.Resources.LastActivity = "Last activity:";
		var guid = Guid.NewGuid();
		var secret = new byte[] { 1, 2, 3, 4 };
		await AppDatabase.Instance.SaveSessionAsync(new Session
		{
			Guid = guid.ToString(),
			Browser = "chrome",
			OperatingSystem = "Windows",
			KeyB64 = Convert.ToBase64String(secret),
			UpdateDateUtc = DateTime.UtcNow,
		});

		Assert.True(await AppDatabase.Instance.HasSessionAsync(guid.ToString()));
		var item = Assert.Single((await AppDatabase.Instance.ListSessionsAsync()).ConvertAll(s => s.ToViewModel()), c => c.Guid == guid);
		Assert.Equal(secret, Convert.FromBase64String((await AppDatabase.Instance.GetSessionAsync(item.Id)).KeyB64));
		Assert.Equal(Browsers.Chrome, item.Browser);
		Assert.Equal("chrome.png", item.Icon);
		Assert.StartsWith("Last activity: ", item.LastActivity);

		await AppDatabase.Instance.DeleteSessionAsync(item.Id);
		Assert.False(await AppDatabase.Instance.HasSessionAsync(guid.ToString()));
	}

	[Fact]
	public async Task PairedComputerIsFoundByItsSessionGuid()
	{
		var guid = Guid.NewGuid();
		await AppDatabase.Instance.SaveSessionAsync(new Session { Guid = guid.ToString(), Browser = "chrome", UpdateDateUtc = DateTime.UtcNow });

		var session = await AppDatabase.Instance.GetSessionAsync(guid);
		Assert.Equal("chrome", session.Browser);
		await AppDatabase.Instance.DeleteSessionAsync(session.Id);
	}

	// Pairing as the computers page does it with a scanned code (name:version:session id:computer's key X):
	// the phone registers with the cloud relay (a fake one on this machine), connects to the session and
	// stores it, and the page lists the computer.
	[Fact]
	public async Task ScannedCodePairsWithTheComputerThroughTheRelay()
	{
		using var listener = new HttpListener();
		var baseUrl = $"http://127.0.0.1:{Random.Shared.Next(20000, 60000)}/";
		listener.Prefixes.Add(baseUrl);
		listener.Start();
		WebPkiAppConnector.Configuration.CloudClientAddress = baseUrl;
		var deviceId = Guid.NewGuid();
		var requests = new List<string>();
		var server = Task.Run(async () =>
		{
			for (var i = 0; i < 2; i++)
			{
				var ctx = await listener.GetContextAsync();
				requests.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath);
				var body = ctx.Request.Url.AbsolutePath == "/api/Devices"
					? $"{{\"id\":\"{deviceId}\"}}"
					: "{\"properties\":{\"browser\":\"Firefox\",\"operatingSystem\":\"Linux\"}}";
				await ctx.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
				ctx.Response.Close();
			}
		});

		var sessionId = Guid.NewGuid();
		using var computerKey = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
		var x = computerKey.ExportParameters(false).Q.X;
		var code = $"webpki:1:{Convert.ToBase64String(sessionId.ToByteArray())}:{Convert.ToBase64String(x)}";

		var vm = new ComputersViewModel();
		await vm.ConnectComputer(code);
		await server;

		Assert.Equal(new[] { "POST /api/Devices", $"POST /api/Sessions/{sessionId}/Producer" }, requests);
		var item = Assert.Single(vm.ComputerItems, c => c.Guid == sessionId);
		Assert.Equal("Linux", item.OperatingSystem);
		Assert.False(vm.IsEmpty.Value);
		await vm.RemoveConnectedComputer(item.Id);

		// A code that is not a pairing code pairs nothing and is not thrown.
		await vm.ConnectComputer("not-a-code");
		Assert.DoesNotContain(vm.ComputerItems, c => c.Guid == sessionId);
	}

	// A paired computer's request to sign a hash, as it comes through the relay: the phone decrypts it
	// with the session's key and runs it on its command host, which stops at the PKI SDK's licence (see
	// MobileCommandsTests), so the computer gets an error answer. A session the phone never paired is refused.
	[Fact]
	public async Task ComputersSignHashRequestIsDecryptedAndAnsweredWithTheLicenceError()
	{
		var sessionId = Guid.NewGuid().ToString();
		var key = RandomNumberGenerator.GetBytes(32);
		await AppDatabase.Instance.SaveSessionAsync(new Session { Guid = sessionId, Browser = "chrome", OperatingSystem = "Windows", KeyB64 = Convert.ToBase64String(key), EncodedXYB64 = "", UpdateDateUtc = DateTime.UtcNow });
		var command = "{\"command\":\"signHash\",\"requestId\":\"r1\",\"domain\":\"example.com\",\"request\":{\"certificateThumbprint\":\"AQID\",\"digestAlgorithm\":\"SHA-256\",\"hash\":\"AQID\"}}";
		var request = new Melsano.WebPki.CommonApi.CloudRequestMessageModel { Id = "m1", Type = Melsano.WebPki.CommonApi.CloudMessageTypes.Request, Content = Melsano.WebPki.CommonApi.Crypto.AesEncryptMessage(command, key) };

		var response = await Melsano.WebPkiApp.Base.Services.NativeCommandsService.Instance.ProcessCloudAsync(request, sessionId);

		Assert.Equal("m1", response.Id);
		Assert.Equal("Error", response.Type);
		Assert.Contains("Base-64", response.Content);

		var refused = await Melsano.WebPkiApp.Base.Services.NativeCommandsService.Instance.ProcessCloudAsync(new Melsano.WebPki.CommonApi.CloudRequestMessageModel { Id = "m2", Content = request.Content }, Guid.NewGuid().ToString());
		Assert.Equal("Error", refused.Type);
		Assert.Contains("session_not_authorized_device", refused.Content);
		await AppDatabase.Instance.DeleteSessionAsync((await AppDatabase.Instance.ListSessionsAsync()).Single(s => s.Guid == sessionId).Id);
	}
}
