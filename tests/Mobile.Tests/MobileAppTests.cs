using Melsano.WebPkiApp;
using Melsano.Xam.Common;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Mobile.Tests;

// The app's start as the host (Android, not rebuilt) does it: the Forms platform is set up, then `new App()`.
// App.xaml's resources load (converters from Melsano.Xam.Common), the versions are tracked, and the command
// host stops the start at the PKI SDK's restricted-product licence, as in MobileCommandsTests.
[Collection("Mobile databases")]
public class MobileAppTests
{
	class NoSystemResources : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}

	// The host's start; pages need the app's resources, which are loaded before the licence stops the start.
	internal static App Start()
	{
		Device.PlatformServices = new MobileComputersTests.TestPlatform();
		DependencyService.Register<ISystemResourcesProvider, NoSystemResources>();
		Assert.Throws<FormatException>(() => new App());
		return Assert.IsType<App>(Application.Current);
	}

	[Fact]
	public void AppStartsUpToTheLicence()
	{
		var app = Start();
		Assert.IsType<StringIsNotEmptyConverter>(app.Resources["StringNotEmpty"]);
		Assert.Equal(Color.FromHex("#2699D6"), app.Resources["ColorPrimary"]);
		Assert.Null(app.MainPage);
	}
}
