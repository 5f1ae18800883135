/*
 * Adds customers to the schema. Up gives UserSessions a participant address and a region column
 * whose foreign key is set to null when that region is deleted. It also creates
 * CustomerTypeDictionary, seeded with three types, and a Customers table tied to a material, a
 * type and a region, and it indexes every new foreign key. Down drops the foreign key, both tables
 * and the index, then the two columns.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Desktop.Storage.Migrations
{
    /// <inheritdoc />
    public partial class AddCustomers : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing sessions take null and need no default value.
            migrationBuilder.AddColumn<string>(
                name: "ParticipantAddress",
                table: "UserSessions",
                type: "TEXT",
                nullable: true);

            // SQLite adds a foreign key to an existing table only with the column itself.
            migrationBuilder.Sql("ALTER TABLE \"UserSessions\" ADD COLUMN \"ParticipantRegionId\" TEXT NULL CONSTRAINT \"FK_UserSessions_SubjectRFDictionary_ParticipantRegionId\" REFERENCES \"SubjectRFDictionary\" (\"Id\") ON DELETE SET NULL;");

            // Mirrors CustomerType: Name, Code and the BaseEntity key and dates, with Guid and
            // DateTime stored as TEXT in SQLite.
            migrationBuilder.CreateTable(
                name: "CustomerTypeDictionary",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Code = table.Column<int>(type: "INTEGER", nullable: false),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Modified = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CustomerTypeDictionary", x => x.Id);
                });

            // Mirrors Customer. Only MaterialId is required, so a customer always belongs to a
            // material, while its type, region, name and address may stay empty.
            migrationBuilder.CreateTable(
                name: "Customers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    OrderNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    Address = table.Column<string>(type: "TEXT", nullable: true),
                    MaterialId = table.Column<Guid>(type: "TEXT", nullable: false),
                    TypeId = table.Column<Guid>(type: "TEXT", nullable: true),
                    RegionId = table.Column<Guid>(type: "TEXT", nullable: true),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Modified = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Customers", x => x.Id);
                    // The type and region links carry no delete action, unlike the cascade on
                    // MaterialId below.
                    table.ForeignKey(
                        name: "FK_Customers_CustomerTypeDictionary_TypeId",
                        column: x => x.TypeId,
                        principalTable: "CustomerTypeDictionary",
                        principalColumn: "Id");
                    // Cascade: deleting a material deletes its customers with it.
                    table.ForeignKey(
                        name: "FK_Customers_Materials_MaterialId",
                        column: x => x.MaterialId,
                        principalTable: "Materials",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // The region comes from the session-level SubjectRF list, the same table the
                    // participant region refers to.
                    table.ForeignKey(
                        name: "FK_Customers_SubjectRFDictionary_RegionId",
                        column: x => x.RegionId,
                        principalTable: "SubjectRFDictionary",
                        principalColumn: "Id");
                });

            // Seeds three customer types with fixed Ids and Codes 0, 1 and 2. Created and Modified
            // hold DateTime.MinValue, because these rows are inserted directly and never pass
            // through StorageContext's stamping on save.
            migrationBuilder.InsertData(
                table: "CustomerTypeDictionary",
                columns: new[] { "Id", "Code", "Created", "Modified", "Name" },
                columnTypes: new[] { "TEXT", "INTEGER", "TEXT", "TEXT", "TEXT" },
                values: new object[,]
                {
                    { new Guid("3359f01d-591f-4d5b-88ff-6391b5dfd557"), 0, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Участник избирательного, референдумного процесса" },
                    { new Guid("806fa348-d5ae-4f9b-866f-50809a471091"), 2, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Физическое лицо" },
                    { new Guid("fb001846-2da2-430d-91c9-d8819ecce645"), 1, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Юридическое лицо" }
                });

            // Unique: no two sessions may hold the same participant region, while SQLite lets any
            // number of rows leave it null.
            migrationBuilder.CreateIndex(
                name: "IX_UserSessions_ParticipantRegionId",
                table: "UserSessions",
                column: "ParticipantRegionId",
                unique: true);

            // One index per foreign key of Customers, here and in the two below, for lookups by
            // material, region and type.
            migrationBuilder.CreateIndex(
                name: "IX_Customers_MaterialId",
                table: "Customers",
                column: "MaterialId");

            migrationBuilder.CreateIndex(
                name: "IX_Customers_RegionId",
                table: "Customers",
                column: "RegionId");

            migrationBuilder.CreateIndex(
                name: "IX_Customers_TypeId",
                table: "Customers",
                column: "TypeId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key is dropped first, and the column it rests on is dropped last.
            migrationBuilder.DropForeignKey(
                name: "FK_UserSessions_SubjectRFDictionary_ParticipantRegionId",
                table: "UserSessions");

            // Customers is dropped before CustomerTypeDictionary, which its TypeId foreign key
            // references.
            migrationBuilder.DropTable(
                name: "Customers");

            migrationBuilder.DropTable(
                name: "CustomerTypeDictionary");

            // The index is dropped before the ParticipantRegionId column it covers.
            migrationBuilder.DropIndex(
                name: "IX_UserSessions_ParticipantRegionId",
                table: "UserSessions");

            migrationBuilder.DropColumn(
                name: "ParticipantAddress",
                table: "UserSessions");

            migrationBuilder.DropColumn(
                name: "ParticipantRegionId",
                table: "UserSessions");
        }
    }
}
