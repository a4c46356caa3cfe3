/*
 * Translates a XAdES insertion option into the XML library's insertion option, mapping each of the
 * four members to its same-named counterpart.
 */
using Melsano.Pki.Xml;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Business;

public class XadesOptionsService
{
    public XadesOptionsService() { }

    public XmlInsertionOptions ToXmlInsertionOptions(XadesInsertionOptions option)
    {
        // Any other value, such as an undefined integer cast to the enum, reaches the discard arm
        // and throws NotSupportedException.
        return option switch
        {
            XadesInsertionOptions.AppendChild => XmlInsertionOptions.AppendChild,
            XadesInsertionOptions.PrependChild => XmlInsertionOptions.PrependChild,
            XadesInsertionOptions.AppendSibling => XmlInsertionOptions.AppendSibling,
            XadesInsertionOptions.PrependSibling => XmlInsertionOptions.PrependSibling,
            _ => throw new NotSupportedException($"Unsupported type: {option}")
        };
    }
}
