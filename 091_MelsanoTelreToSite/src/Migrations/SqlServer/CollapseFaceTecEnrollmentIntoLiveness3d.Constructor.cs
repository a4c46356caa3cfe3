/*
 * Gives this partial Entity Framework Core migration class a public constructor that takes no
 * arguments.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.SqlServer.Metadata;

namespace Melsano.TelreTo.Site.Migrations.SqlServer
{
	public partial class CollapseFaceTecEnrollmentIntoLiveness3d : Migration
	{
		/// <summary>
		/// The body is empty, so only the base Migration constructor runs.
		/// </summary>
		public CollapseFaceTecEnrollmentIntoLiveness3d()
		{
		}
	}
}
