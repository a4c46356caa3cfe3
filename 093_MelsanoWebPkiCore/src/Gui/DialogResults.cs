namespace Melsano.WebPkiCore.Gui {

	/// <summary>
	/// Enumeration of simple results that a dialog might have
	/// </summary>
	public enum DialogResults {
		/// <summary>
		/// User clicked on a cancel button
		/// </summary>
		Cancel,
		/// <summary>
		/// User clicked on a OK button
		/// </summary>
		Ok
	}

}
