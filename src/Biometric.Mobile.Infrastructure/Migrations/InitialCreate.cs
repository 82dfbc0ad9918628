/*
 * Creates the SQLite Attendances table, with one row per attendance keyed by Id. Down drops the
 * table.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Biometric.Mobile.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQLite has no GUID, DateTimeOffset or bool types, so GUIDs and timestamps are stored
            // as TEXT and the flag as INTEGER. Only ClosedAt may be null.
            migrationBuilder.CreateTable(
                name: "Attendances",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ClosedAt = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    IsSentToTerminal = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Attendances", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every stored attendance row along with it.
            migrationBuilder.DropTable(
                name: "Attendances");
        }
    }
}
