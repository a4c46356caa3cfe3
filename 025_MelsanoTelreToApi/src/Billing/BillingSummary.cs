/*
 * One user's billing figures: identity fields, then one CountEntry per transaction category, each
 * holding success and fail counts, plus a Total CountEntry.
 */
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Api.Billing
{
	public class BillingSummary
	{
		public string Id { get; set; }
		public string UserName { get; set; }
		public string CustomerId { get; set; }
		public CountEntry nPADES { get; set; }
		public CountEntry nCADES { get; set; }
		public CountEntry nXADES { get; set; }
		public CountEntry nAuths { get; set; }
		public CountEntry nTimestamps { get; set; }
		public CountEntry nOpenSig { get; set; }
		public CountEntry nPdfMarks { get; set; }
		public CountEntry Total { get; set; }
	}
}
