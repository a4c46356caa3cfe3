/*
 * Converts the API's XAdES insertion option into the XML library's matching insertion option,
 * member by member. Any value outside the four listed, such as an undefined integer cast to the
 * enum, throws NotSupportedException. The service holds no state.
 */
using Melsano.Pki.Xml;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;

namespace Melsano.Signer.Site.Business;

public class XadesOptionsService
{
    public XadesOptionsService()
    {
    }

    public XmlInsertionOptions ToXmlInsertionOptions(XadesInsertionOptions option)
    {
        return option switch
        {
            XadesInsertionOptions.AppendToLast => XmlInsertionOptions.AppendToLast,
            XadesInsertionOptions.PrependToFirst => XmlInsertionOptions.PrependToFirst,
            XadesInsertionOptions.PrependToRoot => XmlInsertionOptions.PrependToRoot,
            XadesInsertionOptions.AppendToRoot => XmlInsertionOptions.AppendToRoot,
            _ => throw new NotSupportedException($"Unsupported type: {option}")
        };
    }
}
