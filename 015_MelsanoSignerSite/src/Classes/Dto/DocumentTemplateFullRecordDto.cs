using System;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Classes.Dto
{
    /// <summary>
    /// Document template full report
    /// </summary>
    public class DocumentTemplateReportDto
    {
        /// <summary>
        /// Document id
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Document name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Document creation date
        /// </summary>
        public DateTime CreationDate { get; set; }
        /// <summary>
        /// Record Is deleted, if true, awaiting deletion
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Found indexes
        /// </summary>
        public List<TemplateFieldKeyValueDto> Fields { get; set; }
        /// <summary>
        /// Values indexed from pdf
        /// </summary>
        public List<string> Values { get; set; }
    }

    /// <summary>
    /// PDF index
    /// </summary>
    public class TemplateFieldKeyValueDto
    {
        /// <summary>
        /// Index key found in pdf using formula
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Value found in pdf
        /// </summary>
        public string Value { get; set; }
    }
}
