namespace Melsano.Signer.Api
{
	/// <summary>
	/// Status of a flow action (signer, approver...) within a document's workflow.
	/// </summary>
	public enum ActionStatus
	{
		Created,
		Pending,
		Waiting,
		Completed,
		Refused,
		Signed,
		Approved,
		Rejected,
		// Members the site uses that this version lacked (appended).
		Active,
		Canceled,
		Closed,
		Concluded,
		Done,
		ExternallyConcluded,
		InProgress,
		NotReady,
		NotReleased,
		Running,
		SIGNED_COMPLETED,
		// Members the site uses that this version lacked (appended).
		NotSeen
	}
}
