/*
 * Returns the string id produced when a form is created from a template.
 */
namespace Melsano.Signer.Api.Templates
{
    public class TemplateCreateFormResponse
    {
        public string Id { get; set; }
    }
}
