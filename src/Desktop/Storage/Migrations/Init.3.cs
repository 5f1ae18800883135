using Desktop.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Desktop.Storage.Migrations
{
    public partial class Init : Migration
    {
        /// <summary>
        /// Creates only the two link tables; the three dictionary tables they reference must
        /// already exist, or the foreign keys fail.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "MaterialTypeMaterialSubtype",
                columns: table => new
                {
                    MaterialSubtypeId = table.Column<int>(type: "INTEGER", nullable: false),
                    MaterialTypeId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key makes each subtype-type pair unique, so the same link
                    // can't be stored twice; the leading column, MaterialSubtypeId, also serves
                    // lookups by subtype.
                    table.PrimaryKey("PK_MaterialTypeMaterialSubtype", x => new { x.MaterialSubtypeId, x.MaterialTypeId });
                    // Cascade delete removes every link row when its subtype is deleted, so no row
                    // points at a missing dictionary entry.
                    table.ForeignKey(
                        name: "FK_MaterialTypeMaterialSubtype_MaterialSubtypeDictionary_MaterialSubtypeId",
                        column: x => x.MaterialSubtypeId,
                        principalTable: "MaterialSubtypeDictionary",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_MaterialTypeMaterialSubtype_MaterialTypeDictionary_MaterialTypeId",
                        column: x => x.MaterialTypeId,
                        principalTable: "MaterialTypeDictionary",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "MaterialTypeProducerType",
                columns: table => new
                {
                    MaterialTypeId = table.Column<int>(type: "INTEGER", nullable: false),
                    ProducerTypeId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Key order here puts MaterialTypeId first, the reverse of the subtype table,
                    // so lookups by material type use the key directly.
                    table.PrimaryKey("PK_MaterialTypeProducerType", x => new { x.MaterialTypeId, x.ProducerTypeId });
                    table.ForeignKey(
                        name: "FK_MaterialTypeProducerType_MaterialTypeDictionary_MaterialTypeId",
                        column: x => x.MaterialTypeId,
                        principalTable: "MaterialTypeDictionary",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting either the producer type or the material type drops the pairing
                    // through cascade.
                    table.ForeignKey(
                        name: "FK_MaterialTypeProducerType_ProducerTypeDictionary_ProducerTypeId",
                        column: x => x.ProducerTypeId,
                        principalTable: "ProducerTypeDictionary",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
