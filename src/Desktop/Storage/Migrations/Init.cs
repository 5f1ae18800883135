/*
 * Reverts the initial schema by removing two foreign keys and then twelve tables in a fixed order.
 * Down drops the keys from CampaignDictionary and CommissionDictionary to UserSessions first, so
 * that UserSessions can be removed before the two tables that referenced it.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Desktop.Storage.Migrations
{
    /// <summary>
    /// Initial DB migration, generated with EF
    /// </summary>
    /// <inheritdoc />
    public partial class Init : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // These foreign keys must be dropped before any table. Otherwise, dropping
            // UserSessions below would fail while CampaignDictionary and CommissionDictionary
            // still point at it.
            migrationBuilder.DropForeignKey(
                name: "FK_CampaignDictionary_UserSessions_UserSessionId",
                table: "CampaignDictionary");

            migrationBuilder.DropForeignKey(
                name: "FK_CommissionDictionary_UserSessions_UserSessionId",
                table: "CommissionDictionary");

            migrationBuilder.DropTable(
                name: "DigitalImages");

            migrationBuilder.DropTable(
                name: "MaterialTypeMaterialSubtype");

            migrationBuilder.DropTable(
                name: "MaterialTypeProducerType");

            migrationBuilder.DropTable(
                name: "Materials");

            migrationBuilder.DropTable(
                name: "MaterialShapeDictionary");

            migrationBuilder.DropTable(
                name: "MaterialSubtypeDictionary");

            migrationBuilder.DropTable(
                name: "MaterialTypeDictionary");

            migrationBuilder.DropTable(
                name: "ProducerTypeDictionary");

            migrationBuilder.DropTable(
                name: "SubjectRFDictionary");

            migrationBuilder.DropTable(
                name: "UserSessions");

            // CampaignDictionary and CommissionDictionary are dropped last, after UserSessions.
            // This works only because their foreign keys were removed at the start.
            migrationBuilder.DropTable(
                name: "CampaignDictionary");

            migrationBuilder.DropTable(
                name: "CommissionDictionary");
        }
    }
}
