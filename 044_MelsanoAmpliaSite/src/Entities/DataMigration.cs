using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;

namespace Melsano.Amplia.Site.Entities;

/// <summary>
/// Database Migrations that have been applied to the database.
/// </summary>
public class DataMigration
{
    /// <summary>Unique code of the migration</summary>
    [Key]
    [Required]
    [MaxLength(150)]
    public string MigrationId { get; set; } = null!;


    /// <summary>Product version when this migration was applied</summary>
    [Required]
    [MaxLength(32)]
    public string ProductVersion { get; set; } = null!;
}
