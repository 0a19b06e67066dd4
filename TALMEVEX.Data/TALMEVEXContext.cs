/*
 * Entity Framework Core context over SQL Server that exposes four entity sets. The connection
 * comes in one of two ways. Either options are passed in, and that constructor migrates the
 * database at once, or OnConfiguring reads the "TALMEVEX.DB" connection string from an
 * IConfiguration and falls back to a fixed server. OnModelCreating maps the column names, types,
 * lengths and defaults for materials and print jobs. DbForceMigrate lets contexts built without
 * options be migrated on demand, logging failures instead of throwing them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.Configuration;
using NLog;
using System;
using System.Linq;

namespace TALMEVEX.Data
{
    public class TALMEVEXContext : DbContext
    {
        /// <summary>
        /// Static, so one logger serves every context instance.
        /// </summary>
        static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Leaves _configuration null, so OnConfiguring always takes the fixed connection string.
        /// </summary>
        [Obsolete("This constructor should never be used directly, and is only needed to generate entityframework stuff. Connection string can be adapted as pleased.")]
        public TALMEVEXContext() { }

        /// <summary>
        /// Set only by the IConfiguration constructor and read only in OnConfiguring.
        /// </summary>
        private Microsoft.Extensions.Configuration.IConfiguration _configuration;
        /// <summary>
        /// Unlike the options constructor, this one does not migrate. Call DbForceMigrate if the
        /// schema has to be current.
        /// </summary>
        public TALMEVEXContext(Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Every context built from options applies pending migrations on construction, so each new
        /// instance can touch the schema; a failed migration is logged and thrown.
        /// </summary>
        public TALMEVEXContext(DbContextOptions<TALMEVEXContext> options)
            : base(options)
        {
            // https://stackoverflow.com/questions/29924897/how-to-call-migration-from-code-in-entity-framework-6

            // this will execute at runtime
            try
            {
                Database.Migrate();
            }
            catch (Exception exMigrate)
            {
                Log.Error(exMigrate, "Exception during context initialization 02");
                // Rethrowing makes construction fail, so no caller receives a context over an
                // unmigrated schema.
                throw;
            }
        }

        /// <summary>
        /// Virtual, so derived types can override the sets.
        /// </summary>
        public virtual DbSet<DbModels.MaterialModel> DbSetMaterials { get; set; }
        public virtual DbSet<DbModels.RemnantsModel> DbSetRemnants { get; set; }
        public virtual DbSet<DbModels.MovMagModel> DbSetMovMag { get; set; }
        public virtual DbSet<DbModels.PrintJobQueue> DbSetPrintJobQueues { get; set; }


        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {


            // Options from the options constructor normally arrive already configured, so this
            // fallback serves the other two constructors.
            if (!optionsBuilder.IsConfigured)
            {

                // With no configuration or an empty "TALMEVEX.DB" entry, the hard-coded server
                // below is used instead.
                string cnstr = _configuration?.GetConnectionString("TALMEVEX.DB");
                if (!string.IsNullOrEmpty(cnstr))
                    optionsBuilder.UseSqlServer(cnstr);
                else
                    optionsBuilder.UseSqlServer(@"Server=sqldev.example;Database=TALMEVEX;Trusted_Connection=True;");
            }

        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<DbModels.MaterialModel>(entity =>
            {
                // The index name matches the one InitDb creates, so the model and the database
                // agree.
                entity.HasIndex(e => e.MatExtCode, "Idx_Materials_MatExtCode_Unique")
                    .IsUnique();

                entity.Property(e => e.ApprovDate)
                    .HasColumnType("datetime")
                    .HasDefaultValueSql("(getdate())");

                entity.Property(e => e.ApprovUser)
                    .HasMaxLength(50)
                    .HasDefaultValueSql("('')");

                // The LMm, TMm and WMm properties map to the L_mm, T_mm and W_mm columns, stored
                // with three decimal places.
                entity.Property(e => e.LMm)
                    .HasColumnType("decimal(18, 3)")
                    .HasColumnName("L_mm");

                entity.Property(e => e.MatDesc)
                    .HasMaxLength(500)
                    .HasDefaultValueSql("('')")
                    .HasComment("Description");

                entity.Property(e => e.TMm)
                    .HasColumnType("decimal(18, 3)")
                    .HasColumnName("T_mm");

                entity.Property(e => e.WMm)
                    .HasColumnType("decimal(18, 3)")
                    .HasColumnName("W_mm");
            });

            modelBuilder.Entity<DbModels.PrintJobQueue>(entity =>
            {
                // IdxPrintJob does not follow EF's key naming convention, so it has to be declared
                // as the key explicitly.
                entity.HasKey(e => e.IdxPrintJob);

                // Without this line the table name would come from the DbSet property,
                // DbSetPrintJobQueues.
                entity.ToTable("PrintJobQueue");

                // The date columns use lower-camel names and the legacy datetime type instead of
                // EF's default datetime2.
                entity.Property(e => e.DtEnd)
                    .HasColumnType("datetime")
                    .HasColumnName("dtEnd");

                entity.Property(e => e.DtLastTry)
                    .HasColumnType("datetime")
                    .HasColumnName("dtLastTry");

                entity.Property(e => e.DtStart)
                    .HasColumnType("datetime")
                    .HasColumnName("dtStart");

                entity.Property(e => e.KeyParam).HasMaxLength(50);

                entity.Property(e => e.PrtName)
                    .HasMaxLength(500)
                    .HasColumnName("prtName");

                entity.Property(e => e.Stato).HasColumnName("stato");

                entity.Property(e => e.TipoReport).HasMaxLength(250);
            });
        }
        /// <summary>
        /// Migrates like the options constructor, for contexts built another way; here errors are
        /// logged, never thrown.
        /// </summary>
        public void DbForceMigrate()
        {
            // https://stackoverflow.com/questions/29924897/how-to-call-migration-from-code-in-entity-framework-6

            // this will execute at runtime
            try
            {
                Database.Migrate();
                Log.Info("DbForceMigrate: done!");
            }
            catch (Exception exMigrate)
            {
                // The exception is swallowed, so the caller carries on against whatever schema
                // exists, and the log is the only trace.
                Log.Error(exMigrate, "DbForceMigrate: Exception during context initialization 01");
            }

        }
    }
}
