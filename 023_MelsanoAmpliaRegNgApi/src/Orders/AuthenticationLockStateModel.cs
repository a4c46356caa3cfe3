/*
 * Authentication lock status: locked flag, attempts left and optional unlock delay.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class AuthenticationLockStateModel
	{
		public bool IsLocked { get; set; }
		public int AttemptsRemaining { get; set; }
		public int? UnlocksIn { get; set; }
	}
}
