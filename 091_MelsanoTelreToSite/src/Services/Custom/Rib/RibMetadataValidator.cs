/*
 * Checks and rewrites incoming metadata. 'cartorio' and 'cns' may each appear at most once and
 * must not be empty, and they are required only when RequireOfficeMetadata is set. 'cns' is
 * normalized in place to six digits. 'validade' must be absent and is then filled in from
 * DocumentValidityDays in the default time zone. The first failed check returns false with a
 * message, and the collection passed in is modified.
 */
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;

namespace Melsano.TelreTo.Site.Services.Custom.Rib
{
    public class RibMetadataValidator : IMetadataValidator
    {
        private const string ValidityDateFormat = "yyyy-MM-dd";
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly IOptions<RibConfig> ribConfig;

        public RibMetadataValidator(IOptions<GeneralConfig> generalConfig, IOptions<RibConfig> ribConfig)
        {
            this.generalConfig = generalConfig;
            this.ribConfig = ribConfig;
        }

        /// <summary>
        /// Checks run in a fixed order: cartorio, then cns, then validade. A later failure
        /// therefore leaves an earlier cns rewrite in the collection.
        /// </summary>
        public bool Validate(NameValueCollection metadata, out string failReason)
        {
            {
                // GetValues gives null for an absent key, and one value per occurrence when a key
                // is repeated.
                var values = metadata.GetValues("cartorio");
                if (values != null && values.Any())
                {
                    if (values.Length > 1)
                    {
                        failReason = "Only one 'cartorio' metadata can be specified";
                        return false;
                    }
                    var value = values.First();
                    if (string.IsNullOrEmpty(value))
                    {
                        failReason = "The 'cartorio' metadata cannot be empty";
                        return false;
                    }
                }
                else if (ribConfig.Value.RequireOfficeMetadata)
                {
                    failReason = "The 'cartorio' metadata must be specified";
                    return false;
                }

                values = metadata.GetValues("cns");
                if (values != null && values.Any())
                {
                    if (values.Length > 1)
                    {
                        failReason = "Only one 'cns' metadata can be specified";
                        return false;
                    }
                    var value = values.First();
                    if (string.IsNullOrEmpty(value))
                    {
                        failReason = "The 'cns' metadata cannot be empty";
                        return false;
                    }
                    // The digit-only test uses the value after RemovePunctuation, while the error
                    // messages quote the caller's original text.
                    var withoutPunctuation = value.RemovePunctuation();
                    if (!Regex.IsMatch(withoutPunctuation, @"^\d+$"))
                    {
                        failReason = $"Invalid 'cns' metadata: '{value}' (not a number)";
                        return false;
                    }
                    // TryParse also fails on digit strings too long for int, so both those and
                    // values such as '1234567' (over 999_999) report 'too many digits'.
                    if (!int.TryParse(withoutPunctuation, out var valueNum) || valueNum > 999_999)
                    {
                        failReason = $"Invalid 'cns' metadata: '{value}' (too many digits)";
                        return false;
                    }
                    // Left-pads with zeros, e.g. '12345' parses to 12345 and is stored back as
                    // '012345', replacing the caller's value.
                    var valueStr = valueNum.ToString("D6");
                    metadata.Set("cns", valueStr);
                }
                else if (ribConfig.Value.RequireOfficeMetadata)
                {
                    failReason = "The 'cns' metadata must be specified";
                    return false;
                }
            } // fim validação

            {   // validaçao do validade
                // Any supplied 'validade', even an empty one, is rejected, so the value generated
                // below is the only source.
                var values = metadata.GetValues("validade");
                if (values != null && values.Any())
                {
                    failReason = "Metadata 'validade' cannot be specified (it is automatically generated)";
                    return false;
                }

                // Expiry counts from the current instant and is converted to the configured
                // default zone before the date is taken, so near midnight the day can differ from
                // the server-local day.
                var expiration = DateTimeOffset.Now.AddDays(this.ribConfig.Value.DocumentValidityDays);
                var date = TimeZoneInfo.ConvertTime(expiration, this.generalConfig.Value.GetDefaultTimeZoneInfo()).Date;
                metadata.Set("validade", date.ToString(ValidityDateFormat));
            }

            failReason = null;
            return true;
        }
    }
}
