/*
 * Converts enum values to localized text while CsvHelper writes a field, looking up a key built
 * from the enum's type and member names and using the plain member name when no resource exists.
 * The list converter walks any enumerable, sends each item through one shared enum converter and
 * joins the results with " | ".
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using Melsano.AmpliaRegNg.Site.Business;
using Microsoft.Extensions.Localization;
using System;
using System.Collections;
using System.Linq;

namespace Melsano.AmpliaRegNg.Site.Classes.Csv
{
    /// <summary>
    /// Conversor de CsvHelper que traduz enums usando recursos de localização.
    /// Procura a chave no formato "EnumType.Value" no localizador.
    /// </summary>
    public class LocalizedEnumConverter : DefaultTypeConverter
    {
        private readonly IStringLocalizer<ReportsService> localizer;

        public LocalizedEnumConverter(IStringLocalizer<ReportsService> localizer)
        {
            this.localizer = localizer;
        }

        public override string? ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            // Values that are not enums, null included, get CsvHelper's default text with no
            // lookup.
            if (value is not Enum enumValue)
                return base.ConvertToString(value, row, memberMapData);

            // For enum type E and member A the key is "E.A"; the type name is unqualified, so
            // enums of the same name in different namespaces share keys.
            var key = $"{enumValue.GetType().Name}.{enumValue.ToString()}";
            var localized = this.localizer[key];
            // A missing resource yields the member name, not the key.
            return localized.ResourceNotFound ? enumValue.ToString() : (string?)localized;
        }
    }

    /// <summary>
    /// Conversor de CsvHelper para listas de enums, traduzindo cada valor individualmente
    /// e unindo com separador pipe (" | ").
    /// </summary>
    public class LocalizedEnumListConverter : DefaultTypeConverter
    {
        private const string Separator = " | ";
        private readonly LocalizedEnumConverter enumConverter;

        public LocalizedEnumListConverter(IStringLocalizer<ReportsService> localizer)
        {
            this.enumConverter = new LocalizedEnumConverter(localizer);
        }

        public override string? ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            if (value is not IEnumerable enumerable)
                return base.ConvertToString(value, row, memberMapData);

            // Items that are not enums get default conversion one by one; an empty sequence joins
            // to an empty string.
            var results = enumerable.Cast<object>()
                .Select(v => enumConverter.ConvertToString(v, row, memberMapData));
            return string.Join(Separator, results);
        }
    }
}
