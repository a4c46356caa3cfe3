using Microsoft.Data.SqlClient;

namespace Melsano.Signer.Site.Classes;

/// <summary>
/// Raw-SQL IN lists: each value becomes its own parameter and the list text holds only their
/// names, so no value is placed in the SQL text.
/// </summary>
public static class SqlParameterExtensions
{
    /// <summary>
    /// The parameters (@id0, @id1, ...) and the comma-separated names to put inside IN (...).
    /// </summary>
    public static (List<SqlParameter> Parameters, string InClause) ToSqlParameters(this IEnumerable<Guid> ids, string prefix = "id")
    {
        var parameters = ids.Select((id, i) => new SqlParameter($"@{prefix}{i}", id)).ToList();
        return (parameters, string.Join(", ", parameters.Select(p => p.ParameterName)));
    }
}
