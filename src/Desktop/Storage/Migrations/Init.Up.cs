/*
 * Builds the database schema for sessions, their campaign, commission and region records,
 * materials with their images, and four lookup tables, then seeds the lookups and the pairings
 * between them. Tables are created first, each with only the foreign keys whose target table
 * already exists. Seed rows come next, then indexes. The keys that point at tables created later
 * are added last with AddForeignKey, which is how CampaignDictionary and UserSessions can
 * reference each other. Most user data hangs off UserSessions through cascading keys, and the
 * seeded lookup rows share fixed Guid Ids with the link-table rows, so the two must stay in step.
 */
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
        /// Creates the tables of the first model with their seed rows; the dictionary tables come
        /// before the two link tables that reference them.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Shape lookup: a Guid Id stored as TEXT, a display Name and an integer Code, and the
            // seed rows below use codes 0 to 3. Nothing here makes Code or Name unique, so a
            // second row with an existing Code would be accepted.
            migrationBuilder.CreateTable(
                name: "MaterialShapeDictionary",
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
                    // Id is the only constraint. No link table uses shapes, so the only reference
                    // to this key is Materials.MaterialShapeId.
                    table.PrimaryKey("PK_MaterialShapeDictionary", x => x.Id);
                });

            // Subtype lookup with the same five columns as the shape table. It gets 24 seed rows,
            // and each of them is paired with at least one type through
            // MaterialTypeMaterialSubtype.
            migrationBuilder.CreateTable(
                name: "MaterialSubtypeDictionary",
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
                    // This key is the target of both the link table and
                    // Materials.MaterialSubtypeId, so any seed Id here has to match, character for
                    // character, the subtype values in the link rows inserted further down.
                    table.PrimaryKey("PK_MaterialSubtypeDictionary", x => x.Id);
                });

            // Type lookup with four seed rows, codes 1 to 4. It is the one lookup that both link
            // tables reference.
            migrationBuilder.CreateTable(
                name: "MaterialTypeDictionary",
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
                    // Both link tables cascade from this key, so deleting a type also deletes
                    // every pairing it takes part in. The NoAction key from Materials instead
                    // makes the delete fail while any material still points at the row.
                    table.PrimaryKey("PK_MaterialTypeDictionary", x => x.Id);
                });

            // Producer-type lookup with five seed rows, codes 1 to 5. It is reachable from
            // Materials.ProducerTypeId and from the type-to-producer link table.
            migrationBuilder.CreateTable(
                name: "ProducerTypeDictionary",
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
                    table.PrimaryKey("PK_ProducerTypeDictionary", x => x.Id);
                });

            // Pairing table between subtypes and types. It holds only the two keys, with no Id,
            // Created or Modified of its own, and each row pairs one subtype Id with one type Id.
            migrationBuilder.CreateTable(
                name: "MaterialTypeMaterialSubtype",
                columns: table => new
                {
                    MaterialSubtypeId = table.Column<int>(type: "INTEGER", nullable: false),
                    MaterialTypeId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key rejects a repeated (subtype, type) pair. Because
                    // MaterialSubtypeId leads the key, lookups by subtype can use it, while
                    // lookups by type alone rely on IX_MaterialTypeMaterialSubtype_MaterialTypeId,
                    // created later.
                    table.PrimaryKey("PK_MaterialTypeMaterialSubtype", x => new { x.MaterialSubtypeId, x.MaterialTypeId });
                    // Cascade: deleting a subtype row removes its pairings instead of being
                    // blocked by them.
                    table.ForeignKey(
                        name: "FK_MaterialTypeMaterialSubtype_MaterialSubtypeDictionary_MaterialSubtypeId",
                        column: x => x.MaterialSubtypeId,
                        principalTable: "MaterialSubtypeDictionary",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade on the type side as well, so a pairing never outlives either of its
                    // two lookup rows.
                    table.ForeignKey(
                        name: "FK_MaterialTypeMaterialSubtype_MaterialTypeDictionary_MaterialTypeId",
                        column: x => x.MaterialTypeId,
                        principalTable: "MaterialTypeDictionary",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Pairing table between types and producer types, built like the subtype pairing table
            // with two keys and nothing else.
            migrationBuilder.CreateTable(
                name: "MaterialTypeProducerType",
                columns: table => new
                {
                    MaterialTypeId = table.Column<int>(type: "INTEGER", nullable: false),
                    ProducerTypeId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // MaterialTypeId leads this composite key, so it serves lookups by type.
                    // Lookups by producer type use IX_MaterialTypeProducerType_ProducerTypeId
                    // instead, and an exact duplicate pair is refused.
                    table.PrimaryKey("PK_MaterialTypeProducerType", x => new { x.MaterialTypeId, x.ProducerTypeId });
                    // Deleting a type removes its producer pairings here too, alongside its
                    // subtype pairings.
                    table.ForeignKey(
                        name: "FK_MaterialTypeProducerType_MaterialTypeDictionary_MaterialTypeId",
                        column: x => x.MaterialTypeId,
                        principalTable: "MaterialTypeDictionary",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a producer type removes only its pairings. Materials that point at
                    // it still block that delete through their NoAction key.
                    table.ForeignKey(
                        name: "FK_MaterialTypeProducerType_ProducerTypeDictionary_ProducerTypeId",
                        column: x => x.ProducerTypeId,
                        principalTable: "ProducerTypeDictionary",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Campaign records, each owned by one session through the required UserSessionId. The
            // key to UserSessions can't be declared inline because that table is created later, so
            // it is added at the end. ShortName is the only optional column.
            migrationBuilder.CreateTable(
                name: "CampaignDictionary",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    UserSessionId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Vrn = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    ShortName = table.Column<string>(type: "TEXT", nullable: true),
                    Date = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Modified = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // UserSessions.CandidateCampaignId points at this Id, which gives the two
                    // tables references in both directions.
                    table.PrimaryKey("PK_CampaignDictionary", x => x.Id);
                });

            // Commission records with the same ownership as campaigns: UserSessionId is required,
            // and its key is added after UserSessions exists. NameVP is the only optional column.
            migrationBuilder.CreateTable(
                name: "CommissionDictionary",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    UserSessionId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Vrn = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    NameVP = table.Column<string>(type: "TEXT", nullable: true),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Modified = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CommissionDictionary", x => x.Id);
                });

            // Image records for a material. MaterialId is required, but its key is added only
            // after Materials exists. IsBigFile is a bool stored as INTEGER, and Type is a plain
            // int with no lookup table behind it, so the schema does not check its values.
            migrationBuilder.CreateTable(
                name: "DigitalImages",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Path = table.Column<string>(type: "TEXT", nullable: false),
                    IsBigFile = table.Column<bool>(type: "INTEGER", nullable: false),
                    Type = table.Column<int>(type: "INTEGER", nullable: false),
                    MaterialId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Modified = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DigitalImages", x => x.Id);
                });

            // Material records. Only Id, UserSessionId, OrderNumber, Created and Modified are
            // required; every other column is nullable, so a row can exist with just those set.
            // The nullable bools such as IsValid, Approved and PaidFromFund have three states
            // (null, false, true). Price is a decimal stored as TEXT.
            migrationBuilder.CreateTable(
                name: "Materials",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    UserSessionId = table.Column<Guid>(type: "TEXT", nullable: false),
                    IsValid = table.Column<bool>(type: "INTEGER", nullable: true),
                    Approved = table.Column<bool>(type: "INTEGER", nullable: true),
                    OrderNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    MaterialShapeId = table.Column<Guid>(type: "TEXT", nullable: true),
                    MaterialTypeId = table.Column<Guid>(type: "TEXT", nullable: true),
                    MaterialSubtypeId = table.Column<Guid>(type: "TEXT", nullable: true),
                    ProducerTypeId = table.Column<Guid>(type: "TEXT", nullable: true),
                    ManufacturedOnOwnEquipment = table.Column<bool>(type: "INTEGER", nullable: true),
                    ProducerName = table.Column<string>(type: "TEXT", nullable: true),
                    ProducerLastName = table.Column<string>(type: "TEXT", nullable: true),
                    ProducerMiddleName = table.Column<string>(type: "TEXT", nullable: true),
                    ProducerAddress = table.Column<string>(type: "TEXT", nullable: true),
                    ProducerRegionId = table.Column<Guid>(type: "TEXT", nullable: true),
                    ProducerInn = table.Column<string>(type: "TEXT", nullable: true),
                    NumberContract = table.Column<string>(type: "TEXT", nullable: true),
                    DateContract = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ReleaseDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Edition = table.Column<int>(type: "INTEGER", nullable: true),
                    PaymentDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Price = table.Column<decimal>(type: "TEXT", nullable: true),
                    BillNumber = table.Column<string>(type: "TEXT", nullable: true),
                    PaidFromFund = table.Column<bool>(type: "INTEGER", nullable: true),
                    IsAgent = table.Column<bool>(type: "INTEGER", nullable: true),
                    DeclinedDataAndAppsInfo = table.Column<string>(type: "TEXT", nullable: true),
                    DeclinedLegalRequirementsInfo = table.Column<string>(type: "TEXT", nullable: true),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Modified = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The four inline keys target lookup tables that already exist. The keys for
                    // ProducerRegionId and UserSessionId are added at the end, because
                    // SubjectRFDictionary and UserSessions are created after this table.
                    table.PrimaryKey("PK_Materials", x => x.Id);
                    // No onDelete is given, so the NoAction default applies: a shape referenced by
                    // any material can't be deleted, while a null MaterialShapeId simply leaves
                    // the shape unset.
                    table.ForeignKey(
                        name: "FK_Materials_MaterialShapeDictionary_MaterialShapeId",
                        column: x => x.MaterialShapeId,
                        principalTable: "MaterialShapeDictionary",
                        principalColumn: "Id");
                    // Same NoAction rule for subtypes. Nothing in the schema checks that a
                    // material's subtype is paired with its type in MaterialTypeMaterialSubtype.
                    table.ForeignKey(
                        name: "FK_Materials_MaterialSubtypeDictionary_MaterialSubtypeId",
                        column: x => x.MaterialSubtypeId,
                        principalTable: "MaterialSubtypeDictionary",
                        principalColumn: "Id");
                    // NoAction on the type key, so deleting a type that a material uses fails
                    // rather than clearing the material's MaterialTypeId.
                    table.ForeignKey(
                        name: "FK_Materials_MaterialTypeDictionary_MaterialTypeId",
                        column: x => x.MaterialTypeId,
                        principalTable: "MaterialTypeDictionary",
                        principalColumn: "Id");
                    // NoAction on the producer-type key. As with the subtype, the schema does not
                    // check this value against MaterialTypeProducerType.
                    table.ForeignKey(
                        name: "FK_Materials_ProducerTypeDictionary_ProducerTypeId",
                        column: x => x.ProducerTypeId,
                        principalTable: "ProducerTypeDictionary",
                        principalColumn: "Id");
                });

            // Region records owned by a session. Unlike the four seeded lookups, Code is TEXT here
            // rather than INTEGER, no rows are seeded, and materials refer to a row through
            // ProducerRegionId.
            migrationBuilder.CreateTable(
                name: "SubjectRFDictionary",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    UserSessionId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Code = table.Column<string>(type: "TEXT", nullable: false),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Modified = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SubjectRFDictionary", x => x.Id);
                });

            // Sessions are created last among the tables, since their two inline keys point at the
            // campaign and commission tables. Every column except Id, Created and Modified is
            // nullable, including ArchiveDate.
            migrationBuilder.CreateTable(
                name: "UserSessions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    ArchiveDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CandidateCampaignId = table.Column<Guid>(type: "TEXT", nullable: true),
                    CandidateCommissionId = table.Column<Guid>(type: "TEXT", nullable: true),
                    Participant = table.Column<string>(type: "TEXT", nullable: true),
                    IsAgent = table.Column<bool>(type: "INTEGER", nullable: true),
                    Position = table.Column<string>(type: "TEXT", nullable: true),
                    SubmitName = table.Column<string>(type: "TEXT", nullable: true),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Modified = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserSessions", x => x.Id);
                    // SetNull: deleting a campaign clears CandidateCampaignId and keeps the
                    // session. Together with the unique index added later, each campaign is the
                    // candidate campaign of at most one session.
                    table.ForeignKey(
                        name: "FK_UserSessions_CampaignDictionary_CandidateCampaignId",
                        column: x => x.CandidateCampaignId,
                        principalTable: "CampaignDictionary",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // The same SetNull behavior applies to the commission reference, which is also
                    // backed by a unique index.
                    table.ForeignKey(
                        name: "FK_UserSessions_CommissionDictionary_CandidateCommissionId",
                        column: x => x.CandidateCommissionId,
                        principalTable: "CommissionDictionary",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Four shape rows, listed in Id order, so their codes run 0, 2, 1, 3. Created and
            // Modified are DateTime(1,1,1) with Unspecified kind, which is DateTime.MinValue, so
            // seed rows sort before any saved row by date. columnTypes tells the SQL generator how
            // to write each literal.
            migrationBuilder.InsertData(
                table: "MaterialShapeDictionary",
                columns: new[] { "Id", "Code", "Created", "Modified", "Name" },
                columnTypes: new[] { "TEXT", "INTEGER", "TEXT", "TEXT", "TEXT" },
                values: new object[,]
                {
                    { new Guid("16d2fa11-7eec-49dd-aad9-d129cc6b0a83"), 0, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Копия" },
                    { new Guid("47be09a7-e948-49d3-8b20-e91a248e8b75"), 2, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Макет" },
                    { new Guid("8d2c07c6-8df2-4628-809a-a88f3681f7f2"), 1, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Фотография" },
                    { new Guid("c619cc5b-e596-4006-b3fe-37169bc18384"), 3, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Экземпляр" }
                });

            // 24 subtype rows. Their codes are 4 to 12 and 15 to 29, so code order does not match
            // either Id order or a dense range. Code that looks subtypes up by Code must not
            // assume consecutive values.
            migrationBuilder.InsertData(
                table: "MaterialSubtypeDictionary",
                columns: new[] { "Id", "Code", "Created", "Modified", "Name" },
                columnTypes: new[] { "TEXT", "INTEGER", "TEXT", "TEXT", "TEXT" },
                values: new object[,]
                {
                    { new Guid("0023e789-1e23-4dba-a138-6c08ae04c963"), 16, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Информационный бюллетень газетного формата" },
                    { new Guid("14d4e1f8-ce05-4144-b35d-efa0395660dc"), 24, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Билборд (брандмауэр, баннер, растяжка)" },
                    { new Guid("1e0f9840-4331-4c9f-b185-9d19177ba5c7"), 21, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Баннер" },
                    { new Guid("2aea2e4c-b05f-4a39-80dc-1b08d632ecd0"), 22, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Видеоролик" },
                    { new Guid("39974bed-7f5c-4509-9336-997062d6f6a7"), 8, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Наклейка (стикер)" },
                    { new Guid("3e7d20b1-454c-4f16-8fe9-a1c9a4fb05da"), 20, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Другой" },
                    { new Guid("486db918-71af-4a0b-b704-8116acc13037"), 4, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Брошюра" },
                    { new Guid("51a7236d-d8b7-4f79-bfe7-75c00eecc879"), 6, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Календарь" },
                    { new Guid("52081ef6-430e-499e-b68c-a1d72ed7c4ba"), 12, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Приглашение" },
                    { new Guid("650377f6-5680-47fd-925a-88c9c43e876f"), 17, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Конверт" },
                    { new Guid("754e4819-2d10-49cf-9267-2299ba346e33"), 5, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Буклет" },
                    { new Guid("757136ed-f68c-403c-94a0-94839734ef23"), 15, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Билборд (баннер, растяжка)" },
                    { new Guid("8f58a185-66f0-44c3-9e8a-41205f36e150"), 11, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Плакат (постер, афиша)" },
                    { new Guid("99e878e9-f404-4eb9-b32b-c5bcf50a250b"), 25, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Сувенир (магнит, значок и т.п.)" },
                    { new Guid("a00a347c-20d4-416b-bd89-afa766a6c8eb"), 26, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Приз (медаль, кубок и т.п.)" },
                    { new Guid("a1b31cd7-42f3-480b-a412-b0ea00dfb11a"), 18, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Письмо" },
                    { new Guid("ab89d43c-18b1-4002-a63a-5a67e2d7dad3"), 23, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Аудиоролик" },
                    { new Guid("aed0de58-5244-40e0-822d-d814acb3c442"), 28, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Флаг, вымпел, шарик" },
                    { new Guid("af69b926-8841-4887-becc-18263638fc01"), 7, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Листовка" },
                    { new Guid("be80abd5-3062-4277-ae2e-e4aea76c18a3"), 10, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Открытка (визитка)" },
                    { new Guid("c8e2721f-3215-47bd-8a41-9d675f17df0a"), 19, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Приз (грамота благодарственное письмо и т.п.)" },
                    { new Guid("d48c1651-16cb-45cf-82b4-e299c578063b"), 9, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Объявление" },
                    { new Guid("e0e5f9ea-5f3c-4dc7-a4d8-1256bc65413a"), 29, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Рекламная конструкция" },
                    { new Guid("ee3a1986-3043-4569-85ba-5b2fd50b52aa"), 27, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Одежда (кепка, накидка, жилет, футболка, шарф, платок и т.п.)" }
                });

            // Four type rows with codes 1 to 4. Their Ids are the type values reused in both
            // link-table inserts below.
            migrationBuilder.InsertData(
                table: "MaterialTypeDictionary",
                columns: new[] { "Id", "Code", "Created", "Modified", "Name" },
                columnTypes: new[] { "TEXT", "INTEGER", "TEXT", "TEXT", "TEXT" },
                values: new object[,]
                {
                    { new Guid("17c9cbfa-0c6e-4db6-a15c-b2a2bcf3c4d8"), 3, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Агитационный аудиоматериал" },
                    { new Guid("7781db48-7917-4bbc-82a5-255a581794f0"), 4, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Иной агитационный материал" },
                    { new Guid("dbd5a9d7-e13d-4dc7-9588-5e0ae1db1e63"), 2, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Аудиовизуальный агитационный материал" },
                    { new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2"), 1, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Печатный агитационный материал" }
                });

            // Five producer-type rows with codes 1 to 5. Their Ids are the producer values reused
            // in the type-to-producer link rows.
            migrationBuilder.InsertData(
                table: "ProducerTypeDictionary",
                columns: new[] { "Id", "Code", "Created", "Modified", "Name" },
                columnTypes: new[] { "TEXT", "INTEGER", "TEXT", "TEXT", "TEXT" },
                values: new object[,]
                {
                    { new Guid("206c869a-e159-4b6b-98df-06eec97b523d"), 1, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Полиграфическая организация" },
                    { new Guid("5734875a-74c1-4852-8345-dd24b7c855c4"), 3, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Участник избирательного, референдумного процесса" },
                    { new Guid("74c1c000-3107-490a-9cbc-249d4f397808"), 5, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Иной изготовитель, юридическое лицо" },
                    { new Guid("82afcbf3-4b80-4e7b-a59a-95958d374ba6"), 2, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Индивидуальный предприниматель" },
                    { new Guid("8beb191f-1b39-43b5-97e5-f312e2e50105"), 4, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Иной изготовитель, физическое лицо" }
                });

            // 27 pairings, which must be inserted after the lookups because each Guid has to exist
            // there. Type code 1 gets 15 subtypes, code 4 gets 7, code 2 gets 3 and code 3 gets 2.
            // The subtype with Code 20 appears under all four types, which the composite key
            // allows because each pair differs.
            migrationBuilder.InsertData(
                table: "MaterialTypeMaterialSubtype",
                columns: new[] { "MaterialSubtypeId", "MaterialTypeId" },
                columnTypes: new[] { "TEXT", "TEXT" },
                values: new object[,]
                {
                    { new Guid("0023e789-1e23-4dba-a138-6c08ae04c963"), new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2") },
                    { new Guid("14d4e1f8-ce05-4144-b35d-efa0395660dc"), new Guid("7781db48-7917-4bbc-82a5-255a581794f0") },
                    { new Guid("1e0f9840-4331-4c9f-b185-9d19177ba5c7"), new Guid("dbd5a9d7-e13d-4dc7-9588-5e0ae1db1e63") },
                    { new Guid("2aea2e4c-b05f-4a39-80dc-1b08d632ecd0"), new Guid("dbd5a9d7-e13d-4dc7-9588-5e0ae1db1e63") },
                    { new Guid("39974bed-7f5c-4509-9336-997062d6f6a7"), new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2") },
                    { new Guid("3e7d20b1-454c-4f16-8fe9-a1c9a4fb05da"), new Guid("17c9cbfa-0c6e-4db6-a15c-b2a2bcf3c4d8") },
                    { new Guid("3e7d20b1-454c-4f16-8fe9-a1c9a4fb05da"), new Guid("7781db48-7917-4bbc-82a5-255a581794f0") },
                    { new Guid("3e7d20b1-454c-4f16-8fe9-a1c9a4fb05da"), new Guid("dbd5a9d7-e13d-4dc7-9588-5e0ae1db1e63") },
                    { new Guid("3e7d20b1-454c-4f16-8fe9-a1c9a4fb05da"), new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2") },
                    { new Guid("486db918-71af-4a0b-b704-8116acc13037"), new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2") },
                    { new Guid("51a7236d-d8b7-4f79-bfe7-75c00eecc879"), new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2") },
                    { new Guid("52081ef6-430e-499e-b68c-a1d72ed7c4ba"), new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2") },
                    { new Guid("650377f6-5680-47fd-925a-88c9c43e876f"), new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2") },
                    { new Guid("754e4819-2d10-49cf-9267-2299ba346e33"), new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2") },
                    { new Guid("757136ed-f68c-403c-94a0-94839734ef23"), new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2") },
                    { new Guid("8f58a185-66f0-44c3-9e8a-41205f36e150"), new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2") },
                    { new Guid("99e878e9-f404-4eb9-b32b-c5bcf50a250b"), new Guid("7781db48-7917-4bbc-82a5-255a581794f0") },
                    { new Guid("a00a347c-20d4-416b-bd89-afa766a6c8eb"), new Guid("7781db48-7917-4bbc-82a5-255a581794f0") },
                    { new Guid("a1b31cd7-42f3-480b-a412-b0ea00dfb11a"), new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2") },
                    { new Guid("ab89d43c-18b1-4002-a63a-5a67e2d7dad3"), new Guid("17c9cbfa-0c6e-4db6-a15c-b2a2bcf3c4d8") },
                    { new Guid("aed0de58-5244-40e0-822d-d814acb3c442"), new Guid("7781db48-7917-4bbc-82a5-255a581794f0") },
                    { new Guid("af69b926-8841-4887-becc-18263638fc01"), new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2") },
                    { new Guid("be80abd5-3062-4277-ae2e-e4aea76c18a3"), new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2") },
                    { new Guid("c8e2721f-3215-47bd-8a41-9d675f17df0a"), new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2") },
                    { new Guid("d48c1651-16cb-45cf-82b4-e299c578063b"), new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2") },
                    { new Guid("e0e5f9ea-5f3c-4dc7-a4d8-1256bc65413a"), new Guid("7781db48-7917-4bbc-82a5-255a581794f0") },
                    { new Guid("ee3a1986-3043-4569-85ba-5b2fd50b52aa"), new Guid("7781db48-7917-4bbc-82a5-255a581794f0") }
                });

            // 12 pairings. Type code 1 pairs with producer codes 1, 2 and 3, and each of types 2,
            // 3 and 4 pairs with producer codes 3, 4 and 5. Producer code 3 is therefore paired
            // with every type, and codes 1 and 2 only with type 1.
            migrationBuilder.InsertData(
                table: "MaterialTypeProducerType",
                columns: new[] { "MaterialTypeId", "ProducerTypeId" },
                columnTypes: new[] { "TEXT", "TEXT" },
                values: new object[,]
                {
                    { new Guid("17c9cbfa-0c6e-4db6-a15c-b2a2bcf3c4d8"), new Guid("5734875a-74c1-4852-8345-dd24b7c855c4") },
                    { new Guid("17c9cbfa-0c6e-4db6-a15c-b2a2bcf3c4d8"), new Guid("74c1c000-3107-490a-9cbc-249d4f397808") },
                    { new Guid("17c9cbfa-0c6e-4db6-a15c-b2a2bcf3c4d8"), new Guid("8beb191f-1b39-43b5-97e5-f312e2e50105") },
                    { new Guid("7781db48-7917-4bbc-82a5-255a581794f0"), new Guid("5734875a-74c1-4852-8345-dd24b7c855c4") },
                    { new Guid("7781db48-7917-4bbc-82a5-255a581794f0"), new Guid("74c1c000-3107-490a-9cbc-249d4f397808") },
                    { new Guid("7781db48-7917-4bbc-82a5-255a581794f0"), new Guid("8beb191f-1b39-43b5-97e5-f312e2e50105") },
                    { new Guid("dbd5a9d7-e13d-4dc7-9588-5e0ae1db1e63"), new Guid("5734875a-74c1-4852-8345-dd24b7c855c4") },
                    { new Guid("dbd5a9d7-e13d-4dc7-9588-5e0ae1db1e63"), new Guid("74c1c000-3107-490a-9cbc-249d4f397808") },
                    { new Guid("dbd5a9d7-e13d-4dc7-9588-5e0ae1db1e63"), new Guid("8beb191f-1b39-43b5-97e5-f312e2e50105") },
                    { new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2"), new Guid("206c869a-e159-4b6b-98df-06eec97b523d") },
                    { new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2"), new Guid("5734875a-74c1-4852-8345-dd24b7c855c4") },
                    { new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2"), new Guid("82afcbf3-4b80-4e7b-a59a-95958d374ba6") }
                });

            // Indexes the owner column, so fetching a session's campaigns, and the cascade when a
            // session is deleted, can find rows without scanning the table.
            migrationBuilder.CreateIndex(
                name: "IX_CampaignDictionary_UserSessionId",
                table: "CampaignDictionary",
                column: "UserSessionId");

            // The same owner index for commissions, serving the per-session lookup and the cascade
            // from UserSessions.
            migrationBuilder.CreateIndex(
                name: "IX_CommissionDictionary_UserSessionId",
                table: "CommissionDictionary",
                column: "UserSessionId");

            // Indexes MaterialId, so a material's images are found quickly and the cascade from
            // Materials can locate them.
            migrationBuilder.CreateIndex(
                name: "IX_DigitalImages_MaterialId",
                table: "DigitalImages",
                column: "MaterialId");

            // Indexes MaterialShapeId, which lets the NoAction check find referencing materials
            // when a shape is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Materials_MaterialShapeId",
                table: "Materials",
                column: "MaterialShapeId");

            // Indexes MaterialSubtypeId for filtering and for the NoAction check on subtype
            // deletes.
            migrationBuilder.CreateIndex(
                name: "IX_Materials_MaterialSubtypeId",
                table: "Materials",
                column: "MaterialSubtypeId");

            // Indexes MaterialTypeId for filtering and for the NoAction check on type deletes.
            migrationBuilder.CreateIndex(
                name: "IX_Materials_MaterialTypeId",
                table: "Materials",
                column: "MaterialTypeId");

            // Created before the ProducerRegionId key itself exists; it serves that key once it is
            // added below.
            migrationBuilder.CreateIndex(
                name: "IX_Materials_ProducerRegionId",
                table: "Materials",
                column: "ProducerRegionId");

            // Indexes ProducerTypeId for filtering and for the NoAction check on producer-type
            // deletes.
            migrationBuilder.CreateIndex(
                name: "IX_Materials_ProducerTypeId",
                table: "Materials",
                column: "ProducerTypeId");

            // Indexes the owning session, used when listing a session's materials and by the
            // cascade from UserSessions.
            migrationBuilder.CreateIndex(
                name: "IX_Materials_UserSessionId",
                table: "Materials",
                column: "UserSessionId");

            // Covers lookups by type alone, which the composite key led by MaterialSubtypeId can't
            // serve.
            migrationBuilder.CreateIndex(
                name: "IX_MaterialTypeMaterialSubtype_MaterialTypeId",
                table: "MaterialTypeMaterialSubtype",
                column: "MaterialTypeId");

            // Covers lookups by producer type alone, which the composite key led by MaterialTypeId
            // can't serve.
            migrationBuilder.CreateIndex(
                name: "IX_MaterialTypeProducerType_ProducerTypeId",
                table: "MaterialTypeProducerType",
                column: "ProducerTypeId");

            // Owner index for regions, serving the per-session lookup and the cascade when a
            // session is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_SubjectRFDictionary_UserSessionId",
                table: "SubjectRFDictionary",
                column: "UserSessionId");

            // The unique flag rejects a second session pointing at the same campaign, so the link
            // from session to campaign is one-to-one.
            migrationBuilder.CreateIndex(
                name: "IX_UserSessions_CandidateCampaignId",
                table: "UserSessions",
                column: "CandidateCampaignId",
                unique: true);

            // The same one-to-one rule for commissions: two sessions can't name the same
            // CandidateCommissionId.
            migrationBuilder.CreateIndex(
                name: "IX_UserSessions_CandidateCommissionId",
                table: "UserSessions",
                column: "CandidateCommissionId",
                unique: true);

            // Added only now, because it closes the cycle with UserSessions.CandidateCampaignId.
            // Cascade deletes a session's campaigns together with the session.
            migrationBuilder.AddForeignKey(
                name: "FK_CampaignDictionary_UserSessions_UserSessionId",
                table: "CampaignDictionary",
                column: "UserSessionId",
                principalTable: "UserSessions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Closes the commission side of the cycle, and cascade removes a session's commissions
            // with it.
            migrationBuilder.AddForeignKey(
                name: "FK_CommissionDictionary_UserSessions_UserSessionId",
                table: "CommissionDictionary",
                column: "UserSessionId",
                principalTable: "UserSessions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Deleting a material deletes its images. Images stay reachable from the session
            // through the material, since they carry no UserSessionId of their own.
            migrationBuilder.AddForeignKey(
                name: "FK_DigitalImages_Materials_MaterialId",
                table: "DigitalImages",
                column: "MaterialId",
                principalTable: "Materials",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // No onDelete, so NoAction applies: a region can't be deleted while a material names
            // it as ProducerRegionId, and a null ProducerRegionId leaves the region unset.
            migrationBuilder.AddForeignKey(
                name: "FK_Materials_SubjectRFDictionary_ProducerRegionId",
                table: "Materials",
                column: "ProducerRegionId",
                principalTable: "SubjectRFDictionary",
                principalColumn: "Id");

            // Deleting a session cascades to its materials, and from there to their images through
            // the key above.
            migrationBuilder.AddForeignKey(
                name: "FK_Materials_UserSessions_UserSessionId",
                table: "Materials",
                column: "UserSessionId",
                principalTable: "UserSessions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Deleting a session also removes its regions, completing the cascade from
            // UserSessions to every session-owned table created here.
            migrationBuilder.AddForeignKey(
                name: "FK_SubjectRFDictionary_UserSessions_UserSessionId",
                table: "SubjectRFDictionary",
                column: "UserSessionId",
                principalTable: "UserSessions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        
        }
    }
}
