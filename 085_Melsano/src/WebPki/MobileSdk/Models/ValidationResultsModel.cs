/*
 * Plain data shape converted by ValidationResults; all three lists must be non-null there.
 */
using System.Collections.Generic;

namespace Melsano.WebPki.MobileSdk.Models
{
	public class ValidationResultsModel
	{
		public List<ValidationItemModel> PassedChecks { get; set; }
		public List<ValidationItemModel> Errors { get; set; }
		public List<ValidationItemModel> Warnings { get; set; }
	}
}
