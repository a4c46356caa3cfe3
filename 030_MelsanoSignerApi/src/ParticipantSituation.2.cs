/*
 * Participant states: completed, which is zero and thus the default, or pending.
 */
namespace Melsano.Signer.Api
{
	public enum ParticipantSituation
	{
		Completed = 0,

		Pending = 1,
    }
}
