/*
 * Outcomes of a database check, from missing migration metadata to fully ready.
 */
namespace Melsano.CommonEntityFramework
{
	public enum DatabaseStates
	{
		NoMetadata,
		Outdated,
		NoAccess,
		NotInitialized,
		OK
	}
}
