/*
 * Gives a detailed view of one signed terms-of-use record, adding the version date, IP address,
 * authentication types, certificate data, a preview location and a history of list items to the
 * list item.
 */
using Melsano.Signer.Api.Users;
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.TermsOfUse
{
    public class SignedTermsOfUseDetailsModel : SignedTermsOfUseListItemModel
    {
        public DateTimeOffset VersionCreationDate { get; set; }
        public string IpAddress { get; set; }
        public List<AuthenticationTypes> AuthenticationTypes { get; set; }
        public SignedTermsOfUseCertificateModel Certificate { get; set; }
        public string PreviewLocation { get; set; }
        public List<SignedTermsOfUseListItemModel> History { get; set; }
    }
}
