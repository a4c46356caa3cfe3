using System;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// Deduplicate Document Mark list by unique type and pageNumber
/// </summary>
public class DocumentMarkDtoTypeAndPageNumberEqualityComparer : IEqualityComparer<DocumentMarkDto>
{
    /// <summary>
    /// Both arguments are dereferenced, so a null mark throws NullReferenceException rather than
    /// comparing as unequal.
    /// </summary>
    public bool Equals(DocumentMarkDto? mark1, DocumentMarkDto? mark2)
    {
        if (mark1.Type == mark2.Type)
            return mark1.PageNumber == mark2.PageNumber;

        return false;
    }
    /// <summary>
    /// Hashes the same two fields Equals compares, as Distinct and HashSet require.
    /// </summary>
    public int GetHashCode(DocumentMarkDto mark) => HashCode.Combine(mark.Type, mark.PageNumber);
}
