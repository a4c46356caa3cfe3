using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Documents
{
    /// <summary>
    /// A tag as sent on create/edit: its id, position and text.
    /// </summary>
    public class DocumentTagData
    {
        public Guid Id { get; set; }
        public int Index { get; set; }
        public string Text { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
    }
}
