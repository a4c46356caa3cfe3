namespace Melsano.WebPkiApp.Fonts
{
	/// <summary>
	/// Glyphs of the Material Icons font (App.xaml's MaterialIconsRegular) that the pages name.
	/// </summary>
	public static class MaterialIconsRegular
	{
		public const string Close = "\ue5cd";
	}
}
