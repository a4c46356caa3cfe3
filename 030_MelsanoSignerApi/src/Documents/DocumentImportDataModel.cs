/*
 * Data for importing a document together with its existing signatures: an identifier, a key, the
 * creator, and flow actions carrying signature evidence.
 */
using Melsano.Signer.Api.Users;
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Documents
{
    public class DocumentImportDataModel
    {
        public Guid Id { get; set; }

        public string Key { get; set; }

        public ParticipantUserModel Creator { get; set; }

        public List<FlowActionImportDataModel> FlowActions { get; set; }
    }

    /// <summary>
    /// Recursive: a rule action lists its member users as nested entries of the same type, each
    /// with its own evidence fields.
    /// </summary>
    public class FlowActionImportDataModel : SignatureImportDataModel
    {
        public Guid Id { get; set; }

        public List<FlowActionImportDataModel> SignRuleUsers { get; set; }
    }

    public class SignatureImportDataModel
    {
        public byte[] EvidencesBytes { get; set; }

        public string SignatureHash { get; set; }

        public string SigningCertificateThumbprint { get; set; }

        public string SignatureFieldName { get; set; }

        public bool? IsElectronicTimestamp { get; set; }
    }
}
