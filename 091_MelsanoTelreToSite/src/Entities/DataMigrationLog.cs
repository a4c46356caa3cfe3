using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Site.Entities
{
	/// <summary>
	/// Represents a data migration that was executed successfully.
	/// </summary>
	public class DataMigrationLog
	{
		/// <summary>
		/// ID of the migration. Example: M_xyz
		/// </summary>
		[Key, Required]
		[MaxLength(150)]
		public string MigrationId { get; set; }

		/// <summary>
		/// Product version.
		/// </summary>
		[Required]
		[MaxLength(32)]
		public string ProductVersion { get; set; }
	}
}
