/*
 * Names the provider type an instance uses; the factory rejects empty.
 */
namespace Melsano.PgccService
{
	public class PgccServiceOptions
	{
		public string Type { get; set; }
	}
}
