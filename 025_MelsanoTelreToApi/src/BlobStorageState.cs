/*
 * Storage states, telling ready-but-empty apart from ready, with Disabled as the zero default.
 */
namespace Melsano.TelreTo.Api
{
	public enum BlobStorageState
	{
		Disabled = 0,
		ReadyAndEmpty = 1,
		Ready = 2,
		Error = 3
	}
}
