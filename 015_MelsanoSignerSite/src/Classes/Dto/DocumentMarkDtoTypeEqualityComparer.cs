using System.Collections.Generic;

namespace Melsano.Signer.Site.Classes.Dto
{
    /// <summary>
    /// Deduplicate Document Mark list by unique type
    /// </summary>
    public class DocumentMarkDtoTypeEqualityComparer : IEqualityComparer<DocumentMarkDto>
    {
        /// <summary>
        /// Only Type counts, so a Distinct with this comparer keeps the first mark of each type and
        /// drops the rest, whatever their page or position; null marks throw.
        /// </summary>
        public bool Equals(DocumentMarkDto? mark1, DocumentMarkDto? mark2) => mark1.Type == mark2.Type;
        public int GetHashCode(DocumentMarkDto mark) => mark.Type.GetHashCode();
    }
}
