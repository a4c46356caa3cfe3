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
		Rejected
	}
}
