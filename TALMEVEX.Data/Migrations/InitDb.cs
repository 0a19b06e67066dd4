/*
 * Migration that creates the Materials table and a unique index on MatExtCode. The table has an
 * identity key, a description, approval fields and three decimal dimensions. Down drops the table,
 * and its index goes with it.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace TALMEVEX.Data.Migrations
{
    public partial class InitDb : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // MatID is an identity column starting at 1 and stepping by 1. When an insert leaves
            // out ApprovDate, it gets the server's current time. MatDesc and ApprovUser get an
            // empty string the same way.
            migrationBuilder.CreateTable(
                name: "Materials",
                columns: table => new
                {
                    MatID = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    MatExtCode = table.Column<int>(type: "int", nullable: false),
                    MatDesc = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: false, defaultValueSql: "('')", comment: "Description"),
                    ApprovDate = table.Column<System.DateTime>(type: "datetime", nullable: false, defaultValueSql: "(getdate())"),
                    ApprovUser = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false, defaultValueSql: "('')"),
                    T_mm = table.Column<decimal>(type: "decimal(18,3)", nullable: false),
                    W_mm = table.Column<decimal>(type: "decimal(18,3)", nullable: false),
                    L_mm = table.Column<decimal>(type: "decimal(18,3)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Materials", x => x.MatID);
                });

            // The database rejects a second row with the same MatExtCode. OnModelCreating declares
            // the same index name, so the model and the schema stay in step.
            migrationBuilder.CreateIndex(
                name: "Idx_Materials_MatExtCode_Unique",
                table: "Materials",
                column: "MatExtCode",
                unique: true);
        }

        /// <summary>
        /// Undoes Up by removing the whole Materials table along with any rows it holds.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Materials");
        }
    }
}
