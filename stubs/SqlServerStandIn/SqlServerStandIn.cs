// Stand-in for the SQL Server provider (Microsoft.EntityFrameworkCore.SqlServer), which needs a
// SQL Server that can't run here. It holds only the provider calls that the project makes and
// hands them on to EF Core's SQLite provider: one database file NAME.db per Database=NAME.
using System.Data.Common;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Sqlite.Migrations.Internal;

namespace Microsoft.EntityFrameworkCore
{
    public static class SqlServerDbContextOptionsExtensions
    {
        public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder, string connectionString)
        {
            var csb = new DbConnectionStringBuilder { ConnectionString = connectionString };
            string dbName = csb.TryGetValue("Database", out object? name) ? $"{name}" : "master";
            return optionsBuilder
                .UseSqlite($"Data Source={dbName}.db")
                .ReplaceService<IMigrationsSqlGenerator, SqlServerStandInMigrationsSqlGenerator>();
        }
    }

    public static class SqlServerModelBuilderExtensions
    {
        /// <summary>
        /// SQLite numbers INTEGER keys by itself: nothing to set on the model.
        /// </summary>
        public static ModelBuilder UseIdentityColumns(this ModelBuilder modelBuilder, long seed = 1, int increment = 1)
            => modelBuilder;
    }

    public static class SqlServerPropertyBuilderExtensions
    {
        public static PropertyBuilder UseIdentityColumn(this PropertyBuilder propertyBuilder, long seed = 1, int increment = 1)
            => propertyBuilder.ValueGeneratedOnAdd().HasAnnotation("Sqlite:Autoincrement", true);
    }

    /// <summary>
    /// Applies the project's SQL Server migrations on SQLite: identity keys become INTEGER
    /// AUTOINCREMENT, "(max)" is dropped from types and getdate() becomes CURRENT_TIMESTAMP.
    /// </summary>
#pragma warning disable EF1001 // the SQLite generator is internal API
    public class SqlServerStandInMigrationsSqlGenerator : SqliteMigrationsSqlGenerator
    {
        public SqlServerStandInMigrationsSqlGenerator(MigrationsSqlGeneratorDependencies dependencies, IRelationalAnnotationProvider migrationsAnnotations)
            : base(dependencies, migrationsAnnotations)
        {
        }

        protected override void ColumnDefinition(string? schema, string table, string name, ColumnOperation operation, IModel? model, MigrationCommandListBuilder builder)
        {
            if (operation["SqlServer:Identity"] != null && operation.ClrType == typeof(int))
            {
                operation.ColumnType = "INTEGER";
                operation["Sqlite:Autoincrement"] = true;
            }
            operation.ColumnType = operation.ColumnType?.Replace("(max)", "");
            operation.DefaultValueSql = operation.DefaultValueSql?.Replace("getdate()", "CURRENT_TIMESTAMP");
            base.ColumnDefinition(schema, table, name, operation, model, builder);
        }
    }
#pragma warning restore EF1001
}
