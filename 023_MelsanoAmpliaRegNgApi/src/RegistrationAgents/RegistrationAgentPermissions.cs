/*
 * Flags saying which management actions are permitted: enable, disable, suspend, approve, cancel,
 * update and regulation approval.
 */
namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class RegistrationAgentPermissions
	{
		public bool Enable { get; set; }
		public bool Disable { get; set; }
		public bool Suspend { get; set; }
		public bool Approve { get; set; }
		public bool Cancel { get; set; }
		public bool Update { get; set; }
		public bool ApproveRegulation { get; set; }
	}
}
