/*
 * Lists the PDF form field names for a PIN/PUK card and the format for the validity end date: a
 * two-digit month, a slash and a four-digit year.
 */
namespace Melsano.Psc.Site.Configuration
{
    public class PinPukCardPdfFormConfig
    {
        public string OrderNumberFieldName { get; set; } = "OrderNumber";
        public string EmailFieldName { get; set; } = "EMAIL";
        public string PinFieldName { get; set; } = "PIN";
        public string PukFieldName { get; set; } = "PUK";
        public string IssueSecretFieldName { get; set; } = "ISSUESECRET";
        public string ValidityEndFieldName { get; set; } = "VALIDITYEND";
        public string ValidityEndFormat { get; set; } = "MM/yyyy";
    }
}
