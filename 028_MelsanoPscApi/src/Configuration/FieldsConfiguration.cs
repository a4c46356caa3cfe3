/*
 * Lists the configurable fields: one order-number field and two issue-secret fields sharing one
 * model type, each set independently.
 */
namespace Melsano.Psc.Api.Configuration
{
    public class FieldsConfiguration
    {
        public OrderNumberFieldModel OrderNumber { get; set; }

        public IssueSecretFieldModel IssueSecret1 { get; set; }

        public IssueSecretFieldModel IssueSecret2 { get; set; }
    }
}
