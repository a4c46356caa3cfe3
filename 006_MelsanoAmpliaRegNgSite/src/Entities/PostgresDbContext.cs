/*
 * Configures the EF model for PostgreSQL on top of the shared AppDbContext model. After the base
 * configuration runs, it pins a set of DateTime properties to a timestamp column type without time
 * zone. It also gives the Order and OrderOtp row versions an empty default. Finally, it makes
 * deleting a document cascade to the document validations that use it as front or back.
 */
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Entities
{
    public class PostgresDbContext : AppDbContext
    {
        /// <summary>
        /// Takes options typed to this context, so the provider configuration registered for it is
        /// used; the event logger is handed on to AppDbContext.
        /// </summary>
        public PostgresDbContext(DbContextOptions<PostgresDbContext> options, IEventLogger eventLogger) : base(options, eventLogger) { }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Runs first so the settings below override any the base model sets for the same
            // properties.
            base.OnModelCreating(modelBuilder);

            #region Força colunas DateTime a armazenar Utc

            // Applied one property at a time, so a new DateTime property that needs the same
            // column type has to be listed here too.
            const string timestampColumnType = "timestamp without time zone";

            modelBuilder.Entity<Holder>()
                .Property(p => p.BirthDate)
                .HasColumnType(timestampColumnType);

            modelBuilder.Entity<LegalRepresentant>()
                .Property(p => p.BirthDate)
                .HasColumnType(timestampColumnType);

            modelBuilder.Entity<RegistrationAgent>()
                .Property(p => p.GraphoscopyConclusionDate)
                .HasColumnType(timestampColumnType);
            modelBuilder.Entity<RegistrationAgent>()
                .Property(p => p.TrainingConclusionDate)
                .HasColumnType(timestampColumnType);

            modelBuilder.Entity<Responsible>()
                .Property(p => p.BirthDate)
                .HasColumnType(timestampColumnType);

            modelBuilder.Entity<ServicePlace>()
                .Property(p => p.RegulationDate)
                .HasColumnType(timestampColumnType);

            modelBuilder.Entity<Subscription>()
                .Property(p => p.DispatchDate)
                .HasColumnType(timestampColumnType);

            modelBuilder.Entity<User>()
                .Property(p => p.BirthDate)
                .HasColumnType(timestampColumnType);

            modelBuilder.Entity<UserExtraInformation>()
                .Property(p => p.GraphoscopyDate)
                .HasColumnType(timestampColumnType);
            modelBuilder.Entity<SafOccurrence>()
                .Property(so => so.Date)
                .HasColumnType(timestampColumnType);
            modelBuilder.Entity<PkiBrazilDailyReport>()
                .Property(dr => dr.Date)
                .HasColumnType(timestampColumnType);
            #endregion

            // PostgreSQL makes no row version: the columns start empty, as the old migration chain added them
            // (EF leaves them out of its inserts and compares them on each update).
            modelBuilder.Entity<Order>()
                .Property(o => o.RowVersion)
                .HasDefaultValue(new byte[0]);
            // Same empty default as Order's row version, for the same reason.
            modelBuilder.Entity<OrderOtp>()
                .Property(o => o.RowVersion)
                .HasDefaultValue(new byte[0]);

            // Cascade: deleting a document row also deletes every validation that references it as
            // front, and the back relationship below behaves the same way. SqlServerDbContext uses
            // Restrict for these two keys instead.
            modelBuilder.Entity<DocumentValidation>()
                .HasOne(dv => dv.DocumentFront)
                .WithMany()
                .HasForeignKey(dv => dv.DocumentFrontId)
                .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<DocumentValidation>()
                .HasOne(dv => dv.DocumentBack)
                .WithMany()
                .HasForeignKey(dv => dv.DocumentBackId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
