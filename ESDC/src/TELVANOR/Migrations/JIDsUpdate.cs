/*
 * Adds a nullable longtext EnciptJID2 column to the JIDs table in Up and removes it in Down,
 * matching the model snapshot, where it is the only JIDs string property not marked required.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Pomelo.EntityFrameworkCore.MySql.Metadata;

#nullable disable

namespace TELVANOR.Migrations
{
    /// <inheritdoc />
    public partial class JIDsUpdate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get NULL and no default value is needed.
            migrationBuilder.AddColumn<string>(
                name: "EnciptJID2",
                table: "JIDs",
                type: "longtext",
                nullable: true)
                .Annotation("MySql:CharSet", "utf8mb4");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any values stored in it.
            migrationBuilder.DropColumn(
                name: "EnciptJID2",
                table: "JIDs");
        }
    }
}
