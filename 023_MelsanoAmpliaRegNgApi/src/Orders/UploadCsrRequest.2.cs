namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Parameters for CSR uploading
	/// </summary>
	public class UploadCsrRequest
	{
		/// <summary>
		/// CSR in base 64 (swapped for characters that may break the HTTP post: ./ instead of +/)
		/// </summary>
		public string Csr { get; set; }

		/// <summary>
		/// File name that contains the CSR
		/// </summary>
		public string CsrFileName { get; set; }

	}
}
