/*
 * Supplies translated display labels for the metadata keys that AmpliaRegCertificateIssuingService
 * writes into a start-issue result. The keys are the string constants in MetadataNames, and
 * GetMetadataLabels maps each known key to a fresh dictionary of labels keyed by the language
 * codes "en", "pt" and "es". An unknown key gets null instead of a dictionary, so any caller that
 * shows labels must cope with a key it has no text for.
 */
namespace Melsano.Amplia.Site.Services.CertificateIssuing;

public class AmpliaRegCertificateIssuingMetadataProvider : ICertificateIssuingMetadataProvider
{
    /// <summary>
    /// The constant values are the exact keys stored in the result metadata by getMetadata, so
    /// changing a value changes both the stored key and the label lookup at once.
    /// </summary>
    public static class MetadataNames
    {
        public const string OrganizationName = "OrganizationName";
        public const string OrganizationIdentifier = "OrganizationIdentifier";
        public const string HolderName = "HolderName";
        public const string HolderIdentifier = "HolderIdentifier";
        public const string HolderCpf = "HolderCpf";
    }

    /// <summary>
    /// C# string switches compare ordinally, so a key that differs only in letter case falls to
    /// default and returns null; each matching call builds a new dictionary, so callers may modify
    /// it freely.
    /// </summary>
    public Dictionary<string, string>? GetMetadataLabels(string name)
    {
        switch (name)
        {
            case MetadataNames.OrganizationName:
                return new Dictionary<string, string>
                {
                    ["en"] = "Organization name",
                    ["pt"] = "Nome da empresa ou órgão",
                    ["es"] = "Nombre de la organización",
                };

            case MetadataNames.OrganizationIdentifier:
                return new Dictionary<string, string>
                {
                    ["en"] = "Organization identifier",
                    ["pt"] = "Número de identificação da empresa ou órgão",
                    ["es"] = "Número de identificación de la organización",
                };

            case MetadataNames.HolderName:
                return new Dictionary<string, string>
                {
                    ["en"] = "Name of the person responsible",
                    ["pt"] = "Nome do responsável",
                    ["es"] = "Nombre del responsable",
                };

            case MetadataNames.HolderIdentifier:
                return new Dictionary<string, string>
                {
                    ["en"] = "Identification number of the person responsible",
                    ["pt"] = "Número de identicação do responsável",
                    ["es"] = "Número de identificación del responsable",
                };

            // getMetadata stores the holder identifier under HolderCpf only when it passes
            // Util.IsValidCpf, and under HolderIdentifier otherwise, so a given result carries at
            // most one of these two labels.
            case MetadataNames.HolderCpf:
                return new Dictionary<string, string>
                {
                    ["en"] = "CPF of the person responsible",
                    ["pt"] = "CPF do responsável",
                    ["es"] = "CPF del responsable",
                };

            default:
                return null;
        }
    }
}
