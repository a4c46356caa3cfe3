using System.Collections.Generic;

namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// Document Types
    /// </summary>
    public class DocumentTypesConfigModel
    {
        /// <summary>
        /// Define if document types should be requested in document flow
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Type of document to be shown
        /// </summary>
        public List<DocumentTypes> EnabledOptions { get; set; }
    }
}
