namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Response for a RFB query
	/// </summary>
	public class RfbQueryResponse
	{
		/// <summary>
		/// Indicates if the response is approved or not
		/// </summary>
		public bool Approved { get; set; }

		/// <summary>
		/// Rfb return code
		/// </summary>
		public string ReturnCode { get; set; }

		/// <summary>
		/// Failure description
		/// </summary>
		public string Failure { get; set; }

		/// <summary>
		/// Name
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Organization name
		/// </summary>
		public string OrganizationName { get; set; }
	}
}
