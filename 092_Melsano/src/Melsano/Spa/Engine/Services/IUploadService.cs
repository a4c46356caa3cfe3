using Melsano.Spa.Api;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Services
{
	/// <summary>
	/// Exposes methods to upload a file on the request and start a segmented upload session.
	/// </summary>
	public interface IUploadService
	{
		/// <summary>
		/// Uploads the file on current request and returns the uploaded file's model.
		/// Unless <paramref name="segmentedUploadTicket"/> is provided regular upload is assumed.
		/// </summary>
		Task<FileModel> UploadAsync(HttpRequest request, string segmentedUploadTicket = null, string user = null);

		/// <summary>
		/// Starts a segmented upload session and returns the ticket.
		/// The ticket is to be used as <c>X-Upload-Ticket</c> header on later upload requests.
		/// </summary>
		Task<string> StartSegmentedUploadAsync();
	}
}
