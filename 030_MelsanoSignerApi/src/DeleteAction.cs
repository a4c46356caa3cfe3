namespace Melsano.Signer.Api
{
	/// <summary>
	/// Defines the action taken when an element is deleted.
	/// </summary>
	public enum DeleteAction
	{
		/// <summary>
		/// The element will be moved to the Recycle Bin for later deletion.
		/// </summary>
		MoveContent = 0,

		/// <summary>
		/// The element will be deleted definitively.
		/// </summary>
		DeleteContent = 1,
		// Members the site uses that this version lacked (appended).
		Cascade,
		MoveToAnotherOrganization,
		// Members the site uses that this version lacked (appended).
		MoveDocuments,
		NoAction
	}
}
