/*
 * Data shapes for a holder type: a summary with an identifier and name, which the model extends
 * with separate lists of required and optional document types.
 */
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{
    public class HolderTypeModel:HolderTypeSummary
    {   
        
        public List<HolderFileTypes> RequiredDocumentTypes { get; set; }
        public List<HolderFileTypes> OptionalDocumentTypes { get; set; }
    }

    public class HolderTypeSummary
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
