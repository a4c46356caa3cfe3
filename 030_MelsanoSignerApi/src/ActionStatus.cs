namespace Melsano.Signer.Api
{
	/// <summary>
	/// Status of a flow action (signer, approver...) within a document's workflow. The site stores
	/// the code (at most 3 characters) of each member.
	/// </summary>
	public enum ActionStatus
	{
		[Melsano.DataAnnotations.Code("CRT")]
		Created,
		[Melsano.DataAnnotations.Code("PND")]
		Pending,
		// Another name of Created (signers are created Created, approvers Waiting; the flow releases the lowest Waiting step).
		[Melsano.DataAnnotations.Code("WTG")]
		Waiting = Created,
		[Melsano.DataAnnotations.Code("CMP")]
		Completed = 3,
		[Melsano.DataAnnotations.Code("RFS")]
		Refused,
		[Melsano.DataAnnotations.Code("SGN")]
		Signed,
		[Melsano.DataAnnotations.Code("APV")]
		Approved,
		// Another name of Refused (a refusal sets Refused; the refusal lookup and the approvers' mark read Rejected).
		[Melsano.DataAnnotations.Code("RFS")]
		Rejected = Refused,
		// Members the site uses that this version lacked (appended).
		[Melsano.DataAnnotations.Code("ACT")]
		Active = 8,
		[Melsano.DataAnnotations.Code("CNC")]
		Canceled,
		[Melsano.DataAnnotations.Code("CLS")]
		Closed,
		[Melsano.DataAnnotations.Code("CCL")]
		Concluded,
		[Melsano.DataAnnotations.Code("DNE")]
		Done,
		[Melsano.DataAnnotations.Code("EXC")]
		ExternallyConcluded,
		// Another name of Pending (a released step's actions are Pending; the flow waits while one is InProgress).
		[Melsano.DataAnnotations.Code("INP")]
		InProgress = Pending,
		[Melsano.DataAnnotations.Code("NRD")]
		NotReady = 15,
		[Melsano.DataAnnotations.Code("NRL")]
		NotReleased,
		[Melsano.DataAnnotations.Code("RUN")]
		Running,
		[Melsano.DataAnnotations.Code("SCP")]
		SIGNED_COMPLETED,
		// Members the site uses that this version lacked (appended).
		[Melsano.DataAnnotations.Code("NSN")]
		NotSeen
	}
}
