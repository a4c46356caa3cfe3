/*
 * Configures the EF model for SQL Server on top of the shared AppDbContext model, changing only
 * the delete behavior of the document validation foreign keys.
 */
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Entities
{
    public class SqlServerDbContext : AppDbContext
    {
        public SqlServerDbContext(DbContextOptions<SqlServerDbContext> options, IEventLogger eventLogger) : base(options, eventLogger) { }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // Restrict: a document cannot be deleted while a validation still references it as
            // front or back, unlike the cascading PostgreSQL setup.
            modelBuilder.Entity<DocumentValidation>()
                .HasOne(dv => dv.DocumentFront)
                .WithMany()
                .HasForeignKey(dv => dv.DocumentFrontId)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<DocumentValidation>()
                .HasOne(dv => dv.DocumentBack)
                .WithMany()
                .HasForeignKey(dv => dv.DocumentBackId)
                .OnDelete(DeleteBehavior.Restrict);
        }
    }
}
