/*
 * Plain data shape that ValidationItem's internal constructor converts, recursing into
 * InnerValidationResults.
 */
namespace Melsano.WebPki.MobileSdk.Models
{
	public class ValidationItemModel
	{
		public ValidationItemTypes Type { get; set; }
		public string Message { get; set; }
		public string Detail { get; set; }
		public ValidationResultsModel InnerValidationResults { get; set; }
	}
}
