/*
 * Creates the RemnantsList table, in which each remnant row points to a Materials row through
 * MatID, and removes the table again on rollback. Up creates the table with its key and foreign
 * key, then indexes MatID. Down drops the table, and its constraints and index go with it.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace TALMEVEX.Data.Migrations
{
    public partial class AddRemnantsTable : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // RemnID counts up from 1 in steps of 1. No column allows nulls, so every insert must
            // supply Location and Note.
            migrationBuilder.CreateTable(
                name: "RemnantsList",
                columns: table => new
                {
                    RemnID = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    QtyAvail = table.Column<int>(type: "int", nullable: false),
                    Location = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    MatID = table.Column<int>(type: "int", nullable: false),
                    DtMod = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LMm = table.Column<decimal>(type: "decimal(18,3)", nullable: false),
                    TMm = table.Column<decimal>(type: "decimal(18,3)", nullable: false),
                    WMm = table.Column<decimal>(type: "decimal(18,3)", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RemnantsList", x => x.RemnID);
                    // Deleting a Materials row also deletes every remnant that references it. The
                    // Materials table must already exist when this runs.
                    table.ForeignKey(
                        name: "FK_RemnantsList_Materials_MatID",
                        column: x => x.MatID,
                        principalTable: "Materials",
                        principalColumn: "MatID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes MatID so the remnants for one material can be found quickly.
            migrationBuilder.CreateIndex(
                name: "IX_RemnantsList_MatID",
                table: "RemnantsList",
                column: "MatID");
        }

        /// <summary>
        /// Removes only RemnantsList and leaves Materials unchanged.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "RemnantsList");
        }
    }
}
