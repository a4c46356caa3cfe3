namespace Melsano.WebPKI.API {

	/// <summary>
	/// The text the authorize dialogs give a WebPkiException when the dialog itself failed (a
	/// string resource class whose resource is not in the tree; written from those callers).
	/// </summary>
	internal static class Strings {
		internal static string UnexpectedErrors => "Unexpected errors occurred while showing the dialog";
	}
}
