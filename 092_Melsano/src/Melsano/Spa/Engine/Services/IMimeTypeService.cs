/*
 * Contract for checking whether a MIME type is allowed and whether a filename's extension fits it.
 */
namespace Melsano.Spa.Engine.Services
{
	public interface IMimeTypeService
	{
		bool IsAllowed(string mimeType);

		bool IsFilenameExtensionValid(string mimeType, string filename);
	}
}
