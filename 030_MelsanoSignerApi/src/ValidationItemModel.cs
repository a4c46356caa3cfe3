/*
 * One validation finding that can nest the results of an inner validation, forming a tree.
 */
namespace Melsano.Signer.Api
{
    public class ValidationItemModel
    {
        public string Type { get; set; }

        public string Message { get; set; }

        public string Detail { get; set; }

        public ValidationResultsModel InnerValidationResults { get; set; }
    }
}
