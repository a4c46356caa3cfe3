/*
 * One documentation entry, given by name, and whether it is required.
 */
namespace Melsano.AmpliaReg.Api.OrderType
{
    public class DocumentationModel
    {
        public string Name { get; set; }
        public bool Required { get; set; }
    }
}
