/*
 * Supplies English, Portuguese and Spanish labels for metadata field names returned by CaldaVio.
 * It also holds the loose string comparison used across the CaldaVio services. Each label lookup
 * tries fixed Portuguese names in turn through StringMatches and returns a new dictionary keyed by
 * language code, or null for an unknown name.
 */
using Melsano.Amplia.Api;
using Melsano.Pki;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Melsano.Spa.Engine;

namespace Melsano.Amplia.Site.Services.CertificateIssuing.CaldaVio
{
    public class CaldaVioMetadataProvider : ICertificateIssuingMetadataProvider
    {
        public Dictionary<string, string> GetMetadataLabels(string name)
        {
            if (CaldaVioUtil.StringMatches(name, "Data de nascimento"))
            {
                return new Dictionary<string, string>
                {
                    ["en"] = "Birth date",
                    ["pt"] = "Data de nascimento",
                    ["es"] = "Fecha de nacimiento"
                };
            }
            if (CaldaVioUtil.StringMatches(name, "NIS (identificação social)"))
            {
                return new Dictionary<string, string>
                {
                    ["en"] = "NIS (social identification)",
                    ["pt"] = "NIS (identificação social)",
                    ["es"] = "NIS (identificación social)"
                };
            }
            // The 'CPF do titular' and 'Nome do titular' entries label the holder as the person
            // responsible in all three languages.
            if (CaldaVioUtil.StringMatches(name, "CPF do titular"))
            {
                return new Dictionary<string, string>
                {
                    ["en"] = "CPF of person responsible",
                    ["pt"] = "CPF do responsável",
                    ["es"] = "CPF de la persona responsable"
                };
            }
            if (CaldaVioUtil.StringMatches(name, "Nome do titular"))
            {
                return new Dictionary<string, string>
                {
                    ["en"] = "Name of person responsible",
                    ["pt"] = "Nome do responsável",
                    ["es"] = "Nombre de la persona responsable"
                };
            }
            if (CaldaVioUtil.StringMatches(name, "Validade"))
            {
                return new Dictionary<string, string>
                {
                    ["en"] = "Validity",
                    ["pt"] = "Validade",
                    ["es"] = "Validez"
                };
            }
            if (CaldaVioUtil.StringMatches(name, "Número do RG"))
            {
                return new Dictionary<string, string>
                {
                    ["en"] = "Identification number",
                    ["pt"] = "Número do RG",
                    ["es"] = "Número de identificación"
                };
            }
            return null;
        }
    }

    public static class CaldaVioUtil
    {
        /// <summary>
        /// True when s equals any pattern after both are normalized; with no patterns it is false.
        /// </summary>
        public static bool StringMatches(string s, params string[] patterns)
        {
            var sNorm = normalize(s);
            return patterns.Any(p => normalize(p) == sNorm);
        }

        private static string normalize(string s)
        {
            // Null becomes empty, RemoveDiacritics is applied, every character outside A-Z, a-z
            // and 0-9 is removed, and the rest is uppercased. For example, 'Validade:' and
            // 'validade' both become 'VALIDADE'.
            return Regex.Replace((s ?? "").RemoveDiacritics(), @"[^A-Za-z0-9]", "").ToUpper();
        }
    }
}
