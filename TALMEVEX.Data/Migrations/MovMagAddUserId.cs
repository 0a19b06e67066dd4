/*
 * Adds a required UserId text column to MovMag and drops it on rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace TALMEVEX.Data.Migrations
{
    public partial class MovMagAddUserId : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get an empty string, because the column is not nullable and needs a
            // value for them.
            migrationBuilder.AddColumn<string>(
                name: "UserId",
                table: "MovMag",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "UserId",
                table: "MovMag");
        }
    }
}
