using System.Threading;
using System.Threading.Tasks;
using Melsano.PdfService.Api.Conversion;
using Melsano.PdfService.Api.Validation;

namespace Melsano.PdfService.Client
{
	public interface IPdfServiceClient
	{
		/// <summary>Converts the input file to PDF-A format.</summary>
		Task<ConvertToPdfAResponse> ConvertToPdfAAsync(ConvertToPdfARequest request, CancellationToken cancellationToken = default(CancellationToken));

		/// <summary>Tests whether the input file is in the PDF-A format or not.</summary>
		Task<ValidatePdfAResponse> ValidatePdfAAsync(ValidatePdfARequest request, CancellationToken cancellationToken = default(CancellationToken));

		/// <summary>Converts a page of the input PDF to an image; the stream holds the image bytes.</summary>
		Task<System.IO.Stream> ConvertPdfPageToBitmapAsync(ConvertPdfPageToBitmapRequest request, CancellationToken cancellationToken = default(CancellationToken));

		/// <summary>Checks if the client is correctly configured.</summary>
		bool IsConfigured();
	}
}
