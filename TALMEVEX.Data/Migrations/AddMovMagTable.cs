/*
 * Creates the MovMag table, where each row records a quantity and a timestamp against one row of
 * RemnantsList, and removes it on rollback. Up builds the table and its identity key, then the
 * foreign key, then an index on RemnID. Down drops the table, which also removes that key and
 * index.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace TALMEVEX.Data.Migrations
{
    public partial class AddMovMagTable : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // MovID is an identity column seeded at 1 and stepping by 1, so the database assigns
            // it on insert.
            migrationBuilder.CreateTable(
                name: "MovMag",
                columns: table => new
                {
                    MovID = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DtRec = table.Column<DateTime>(type: "datetime2", nullable: false),
                    QtyRec = table.Column<int>(type: "int", nullable: false),
                    RemnID = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MovMag", x => x.MovID);
                    // Deleting a RemnantsList row also deletes its MovMag rows.
                    table.ForeignKey(
                        name: "FK_MovMag_RemnantsList_RemnID",
                        column: x => x.RemnID,
                        principalTable: "RemnantsList",
                        principalColumn: "RemnID",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_MovMag_RemnID",
                table: "MovMag",
                column: "RemnID");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "MovMag");
        }
    }
}
