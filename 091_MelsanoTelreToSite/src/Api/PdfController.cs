/*
 * Applies client-described marks to a PDF and returns the marked file, either inline or as an
 * encrypted blob with a download link. Each mark's text sections are checked for font size, then
 * the mark is converted with a coordinate system built from the request and queued on a PdfMarker.
 * The source file is then streamed through a SHA-1 CryptoStream while the marker writes into
 * memory, so the original's digest can be recorded in the API transaction. Marking-library
 * failures are mapped to TelreToException codes, and any exception is logged as a failed
 * PdfMarking event before being rethrown.
 */
using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Melsano.Pki;
using Melsano.Pki.Exceptions;
using Melsano.Pki.Pdf;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.File;
using Melsano.TelreTo.Api.Pdf;
using Melsano.TelreTo.Site.Attributes;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.BlobStorage;

namespace Melsano.TelreTo.Site.Api
{

	public class PdfController : BaseApiController
	{

		// POST: Api/Pdf/AddMarks
		[HttpPost]
		[ResponseType(typeof(PdfAddMarksResponse))]
		[RestrictTransaction(TransactionTypes.PdfMark)]
		[Route("Api/Pdf/AddMarks")]
		public async Task<IHttpActionResult> AddMarks(PdfAddMarksRequest request)
		{
			try
			{

				var user = await GetApplicationUserAsync();

				var marker = new PdfMarker()
				{
					ThrowIfSignedPdf = request.AbortIfSigned,
					PreserveSignaturesVisualRepresentation = request.PreserveSignaturesVisualRepresentation
				};
				var coordinateSystem = new PdfCoordinatesSystem(request);
				foreach (var markModel in request.Marks)
				{
					// Validate mark
					foreach (var el in markModel.Elements)
					{
						// The null-conditional comparison treats a null TextSections list the same
						// as an empty one.
						if (el.TextSections?.Any() == true)
						{
							foreach (var section in el.TextSections)
							{
								// A null FontSize passes, but an explicit 0 or -2 aborts the whole
								// request before the input file is opened.
								if (section.FontSize != null && section.FontSize <= 0)
								{
									throw new TelreToException(ErrorCodes.PdfInvalidMark,
										"Font size must be greater than 0.");
								}
							}
						}
					}
					var mark = markModel.ToEntity(coordinateSystem);
					marker.AddMark(mark);
				}

				var outStream = new MemoryStream();
				byte[] inputFileDigest;

				try
				{
					using (var inStream = await GetFileStream(request.File))
					{
						var sha1 = SHA1.Create();
						// The digest is computed as the marker reads through this stream, and
						// sha1.Hash is read only after the CryptoStream has been closed.
						using (var shaStream = new CryptoStream(inStream, sha1, CryptoStreamMode.Read))
						{
							marker.WriteMarks(shaStream, outStream);
						}
						inputFileDigest = sha1.Hash;
					}
				}
				catch (SignedPdfToMarkException e)
				{
					throw new TelreToException(ErrorCodes.PdfAbortOperation,
						"The PDF is already digitally signed and the option AbortIfSigned was set.", e);
				}
				catch (PasswordProtectedPdfException e)
				{
					throw new TelreToException(ErrorCodes.PasswordProtectedPdf,
						"Error with PDF password", e);
				}
				catch (ArgumentException e) when (e.Message.Contains("page"))
				{
					// Only ArgumentExceptions whose message contains "page" become the
					// invalid-page error; any other one reaches the outer handler unchanged.
					throw new TelreToException(ErrorCodes.PdfInvalidMarkInvalidPage, e.Message, e);
				}

				var outBytes = outStream.ToArray();

				var resultFile = new FileModel { MimeType = "application/pdf" };

				// When ForceBlobResult is set, or the output is 5242880 bytes or more, the result
				// is stored encrypted under a freshly generated key. The token packs the blob id
				// together with that key, and both the blob and the link use SignatureKeepAlive.
				if (request.ForceBlobResult || outBytes.Length >= 5242880)
				{
					var key = Crypto.GenerateKey();
					var blob = await Global.Storage.StoreEncryptedAsync(OwinDbContext, outBytes, key, new BlobCreationOptions
					{
						MimeType = resultFile.MimeType,
						KeepAlive = SignatureKeepAlive,
						Details = "Result of pdf marks"
					});
					resultFile.BlobToken = new Token(blob.Id, key).Value;
					resultFile.Url = IssueDownloadLink(resultFile.BlobToken, SignatureKeepAlive);
				}
				else
				{
					resultFile.Content = outBytes;
				}

				var response = new PdfAddMarksResponse { File = resultFile };

				// The transaction and the success event are added only on this path, and the
				// single SaveChangesAsync below persists them together.
				ApiTransaction.Insert(OwinDbContext, user, TransactionTypes.PdfMark, true,
					"Original PDF SHA-1: " + Util.ConvertToHexString(inputFileDigest, false));

				Event.InsertSuccess(OwinDbContext, UserId, Operations.PdfMarking, ClientLibHeader);

				await OwinDbContext.SaveChangesAsync();

				return Ok(response);

			}
			catch (Exception ex)
			{
				// This call takes no db context, so the failure is recorded apart from the unsaved
				// OwinDbContext changes; the exception is then rethrown as is.
				await Event.InsertDirectExceptionAsync(UserId, Operations.PdfMarking, ClientLibHeader, ex);
				throw;
			}
		}


	}

}
