using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melsano.WebPkiApp
{
	/// <summary>
	/// The app's shell (App.MainPage): the main menu, from which every other page is pushed.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppShell : Shell
	{
		public AppShell()
		{
			InitializeComponent();
		}
	}
}
