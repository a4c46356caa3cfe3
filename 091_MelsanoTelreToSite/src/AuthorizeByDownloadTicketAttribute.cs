/*
 * Empty marker attribute; the authorization filter admits any action or controller carrying it.
 */
using System;

namespace Melsano.TelreTo.Site {

    public class AuthorizeByDownloadTicketAttribute : Attribute { }

}
