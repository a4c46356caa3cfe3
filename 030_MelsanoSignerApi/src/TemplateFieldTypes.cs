using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// Values follow declaration order from zero; Text is the default value.
    /// </summary>
    public enum TemplateFieldTypes
    {
        Text,
        Email,
        Date,
        ZipCode,
        Identifier,
        CompanyIdentifier,
        MobilePhone,
        SingleChoice,
        Checkbox,
        Number,
        Currency,
        // Members the site uses that this version lacked (appended).
        GlobalHiddenField,
        Name,
        Phone,
        SingleSelectionList
    }
}
