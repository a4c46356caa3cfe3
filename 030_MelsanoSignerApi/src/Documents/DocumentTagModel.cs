using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Documents
{
    /// <summary>
    /// A tag of a document: a label and its value.
    /// </summary>
    public class DocumentTagModel
    {
        public string Label { get; set; }
        public string Value { get; set; }
        public Guid Id { get; set; }
    }
}
