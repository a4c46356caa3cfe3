/*
 * RFB query outcome: approval flag, return code, failure text, and the person and organization
 * names.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class RfbQueryResponse
    {
        public bool Approved { get; set; }
        public string ReturnCode { get; set; }
        public string Failure { get; set; }
        public string Name { get; set; }
        public string OrganizationName { get; set; }
    }
}
