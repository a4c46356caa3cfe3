/*
 * Mail settings input that carries the logo as an UploadModel.
 */
namespace Melsano.Signer.Api.Organizations
{
    public class OrganizationMailSettingsData : BaseOrganizationMailSettingsData
    {
        public UploadModel Logo { get; set; }
    }
}
