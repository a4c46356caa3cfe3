/*
 * Version settings input carrying the logo as an UploadModel.
 */
namespace Melsano.Signer.Api.Organizations
{
    public class OrganizationVersionSettingsData : BaseOrganizationVersionSettingsData
    {
        public UploadModel Logo { get; set; }
    }
}
