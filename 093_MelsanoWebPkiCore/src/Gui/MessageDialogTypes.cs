namespace Melsano.WebPkiCore.Gui {

	/// <summary>
	/// Message dialog type
	/// </summary>
	public enum MessageDialogTypes {
		/// <summary>
		/// Info message
		/// </summary>
		Info,
		/// <summary>
		/// Alert condition, use when showing warning messages
		/// </summary>
		Alert,
		/// <summary>
		/// Critical failure, use when showing error messages
		/// </summary>
		Error
	}
}
