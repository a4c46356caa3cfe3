using System;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// A filter to compare a document's Key object's MetadataFilter field against a specified value.
    /// </summary>
    public struct MetadataFilter
    {
        /// <summary>
        /// Name of the field to compare.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The value to compare.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Construct a new filter for the <c>GetDocumentKeys</c> method.
        /// </summary>
        /// <param name="name">The metadata field name</param>
        /// <param name="value">The value to compare</param>
        public MetadataFilter(string name, string value)
        {
            // Null for either argument is rejected, but empty strings are allowed.
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }
    }
}
