/*
 * Renames the Attendances column OrganizationId to TerminalGroupId in place, so the existing GUID
 * values stay on their rows. Down renames the column back.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Biometric.Mobile.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class AttendanceModelReplacedOrganizationIdWithTerminalGroupId : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.RenameColumn(
                name: "OrganizationId",
                table: "Attendances",
                newName: "TerminalGroupId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This is the exact inverse of Up, so rolling back restores the old column name
            // without dropping data.
            migrationBuilder.RenameColumn(
                name: "TerminalGroupId",
                table: "Attendances",
                newName: "OrganizationId");
        }
    }
}
