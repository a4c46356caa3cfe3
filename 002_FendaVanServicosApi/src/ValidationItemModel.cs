/*
 * One validation check entry with type, message and detail, which can nest further
 * ValidationResultsModel results.
 */
namespace FendaVan.Servicos.Api
{
    public class ValidationItemModel
    {
        public string Type { get; set; }
        public string Message { get; set; }
        public string Detail { get; set; }

        public ValidationResultsModel InnerValidationResults { get; set; }
    }
}
