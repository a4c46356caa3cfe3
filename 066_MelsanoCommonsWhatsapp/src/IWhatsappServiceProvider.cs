using Melsano.Commons.Whatsapp.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Commons.Whatsapp;

/// <summary>
/// One concrete delivery route, such as the direct service or a gateway, behind a common send call.
/// </summary>
public interface IWhatsappServiceProvider
{
    /// <summary>
    /// Send a template message to a user
    /// </summary>
    /// <param name="to">The number o send the message to</param>
    /// <param name="templateName">The name of the template to be used (the template must be previous created and approved)</param>
    /// <param name="headerParameters">The parameters to be used on the header part of the template</param>
    /// <param name="bodyParameters">The parameters to be used on the body part of the template</param>
    /// <param name="buttonUrlParameter">The parameter to be used on the end of the url defined in a template URL button</param>
    /// <param name="languageCode">The code pf the template language (system default will be used if none is used)</param>
    /// <returns>Whatsapp SendResponse if succeded or throws an exception</returns>
    Task<WhatsappSendResponse> SendTemplateMessageAsync(string to, string templateName,
        List<string> headerParameters = null, List<string> bodyParameters = null, string buttonUrlParameter = null, string languageCode = null);

    /// <summary>
    /// Nullable, so callers must treat null as a third case, distinct from true and false.
    /// </summary>
    bool? IsConfigured();
}
