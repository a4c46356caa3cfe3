using Melsano.TelreTo.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Reflection;

namespace Melsano.TelreTo.Site.Services.FortFace
{
    /// <summary>
    /// A JSON converter for enums marked with FortFaceServerEnumAttribute. The serialized enum is
    /// converted to kebab-case if it needs to be serialized as a string.
    /// </summary>
    public class FortFaceServerEnumConverter : StringEnumConverter
    {
        /// <summary>
        /// The second argument lets integer values be read and written as numbers as well as
        /// kebab-case names.
        /// </summary>
        public FortFaceServerEnumConverter() : base(new Newtonsoft.Json.Serialization.KebabCaseNamingStrategy(), true) { }

        public override bool CanConvert(Type objectType)
        {
            if (!base.CanConvert(objectType))
            {
                return false;
            }
            var enumType = Nullable.GetUnderlyingType(objectType) ?? objectType;
            // Restricting to marked enums keeps other enums in these payloads on the default
            // serialization; nullable enums are checked by their underlying type.
            return Attribute.IsDefined(enumType, typeof(FortFaceServerEnumAttribute));
        }
    }
}
