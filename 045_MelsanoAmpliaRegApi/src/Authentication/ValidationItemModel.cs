/*
 * One validation check outcome, which can nest further results through InnerValidationResults.
 */
namespace Melsano.AmpliaReg.Api.Authentication
{
    public class ValidationItemModel
    {
        public string Type { get; set; }
        public string Message { get; set; }
        public string Detail { get; set; }
        public ValidationResultsModel InnerValidationResults { get; set; }
    }
}
