/*
 * Immutable pair of a content length and a digest string, set at construction.
 */
namespace Melsano.Amplia.Site.Classes
{
	public class ContentInfo
	{
		public int Length { get; }
		public string Digest { get; }

		public ContentInfo(int length, string digest)
		{
			this.Length = length;
			this.Digest = digest;
		}
	}
}
