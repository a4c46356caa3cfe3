using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Classes.Dto
{
    /// <summary>
    /// An approver as the signature marks show it (its action status). Written from PkiMarkHelper.GetImageIcon.
    /// </summary>
    public class ApproverDto
    {
        public ActionStatus Status { get; set; }
    }
}
