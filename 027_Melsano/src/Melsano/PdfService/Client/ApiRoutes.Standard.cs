/*
 * Relative route prefixes for the PDF service; client methods append action segments to them.
 */
namespace Melsano.PdfService.Client
{
	class ApiRoutes
	{
		public const string Uploads = "api/uploads";
		public const string Conversions = "api/conversions";
		public const string Validations = "api/validations";
	}
}
