/*
 * EF Core migration that adds the PrintJobQueue table, which TALMEVEXController.AddPrintJob writes
 * to. Up creates the table and Down drops it, so rolling the migration back also discards every
 * queued job. Through the UseSqlServer shown, the SqlServer:Identity annotation becomes an INTEGER
 * AUTOINCREMENT key on SQLite.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace TALMEVEX.Data.Migrations
{
    [DbContext(typeof(TALMEVEXContext))]
    [Migration("20211122090000_AddPrintJobQueue")]
    public partial class AddPrintJobQueue : Migration
    {
        /// <summary>
        /// Creates PrintJobQueue, one row per queued print job, keyed by an identity IdxPrintJob.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The nvarchar lengths cap TipoReport at 250, KeyParam at 50 and prtName at 500
            // characters. Only dtLastTry and dtEnd accept null, which matches the nullable
            // DateTime properties of PrintJobQueue.
            migrationBuilder.CreateTable(
                name: "PrintJobQueue",
                columns: table => new
                {
                    IdxPrintJob = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    TipoReport = table.Column<string>(type: "nvarchar(250)", maxLength: 250, nullable: false),
                    KeyParam = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    prtName = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: false),
                    dtStart = table.Column<DateTime>(type: "datetime", nullable: false),
                    dtLastTry = table.Column<DateTime>(type: "datetime", nullable: true),
                    dtEnd = table.Column<DateTime>(type: "datetime", nullable: true),
                    stato = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PrintJobQueue", x => x.IdxPrintJob);
                });
        }

        /// <summary>
        /// Reverses Up by dropping the whole table together with its rows.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "PrintJobQueue");
        }
    }
}
