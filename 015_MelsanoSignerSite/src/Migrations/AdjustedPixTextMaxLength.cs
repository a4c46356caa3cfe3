/*
 * Registers an Entity Framework Core migration for AppDbContext under its migration identifier
 * through the DbContext and Migration attributes.
 */
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.Signer.Site.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20241031210552_AdjustedPixTextMaxLength")]
public partial class AdjustedPixTextMaxLength : Migration
{
    /// <summary>
    /// Empty parameterless constructor, so EF Core can create the migration by reflection.
    /// </summary>
    public AdjustedPixTextMaxLength()
    {
    }
}
