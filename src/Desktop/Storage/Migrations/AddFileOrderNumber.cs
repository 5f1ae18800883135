/*
 * Adds a non-null integer OrderNumber column, defaulting to 0, to the DigitalImages table, and
 * drops it again on rollback. The migration runner calls Up to apply the schema change or Down to
 * reverse it. BuildTargetModel describes the whole storage model as it stands once Up has run:
 * every entity, column type, key, index, relationship, and the seeded dictionary rows. EF Core
 * uses that description as the model this migration leads to, so it must match the schema Up
 * leaves behind. Entities are named by string, so this file does not depend on the model classes.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Desktop.Storage.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to StorageContext, so only that context's
    /// migrator picks it up. The Migration attribute gives the id that EF records in its history
    /// table once the migration is applied. Migrations are ordered by comparing these ids, so
    /// changing the id string makes EF treat this as a different, unapplied migration.
    /// </summary>
    [DbContext(typeof(StorageContext))]
    [Migration("20230227190545_AddFileOrderNumber")]
    public class AddFileOrderNumber : Migration
    {
        /// <summary>
        /// Runs only when the database's history table does not yet list this migration's id. It
        /// makes a single schema change and touches no existing column or row data beyond filling
        /// the new column.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is NOT NULL, so rows that already exist in DigitalImages need a value
            // when the column appears. defaultValue 0 supplies it, so every image stored before
            // this migration starts with OrderNumber 0 until something rewrites it. Dropping the
            // default or making the column nullable here would also have to change the OrderNumber
            // property in the target model below, which is a non-nullable int.
            migrationBuilder.AddColumn<int>(
                name: "OrderNumber",
                table: "DigitalImages",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);
        }

        /// <summary>
        /// Reverses Up exactly. Any ordering stored in OrderNumber is lost. Running Up again
        /// afterwards gives every existing image 0 once more, not its earlier value.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Removes only the column added by Up. The rest of DigitalImages, including its
            // MaterialId foreign key and index, is left as the earlier model defined it.
            migrationBuilder.DropColumn(
                name: "OrderNumber",
                table: "DigitalImages");
        }

        /// <summary>
        /// Describes the complete model as it is after Up, not just the part this migration
        /// changes. EF reads it as this migration's target model. Every property, key, index and
        /// seed row here has to agree with what the database holds after Up, or later model
        /// comparisons will produce wrong operations.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Records the ProductVersion annotation on the target model. It does not change any
            // table or column.
            modelBuilder
                .HasAnnotation("ProductVersion", "7.0.0");

            // First of two passes over DigitalImage: this one declares scalar columns, key, index
            // and table name. The relationship to Material is added in a later Entity call on the
            // same name, and both calls configure the same entity.
            modelBuilder.Entity("Desktop.Model.Abstract.DigitalImage", b =>
                {
                    // ValueGeneratedOnAdd on a Guid key lets EF create the Id when a new entity is
                    // added with an empty Guid, so callers need not assign one. Guids are stored
                    // in TEXT columns throughout this model.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Created")
                        .HasColumnType("TEXT");

                    // A bool kept in an INTEGER column. The same bool-to-INTEGER mapping is used
                    // for all boolean properties in this model, including the nullable ones on
                    // Material.
                    b.Property<bool>("IsBigFile")
                        .HasColumnType("INTEGER");

                    // MaterialId is the foreign key to Material. It is non-nullable here, which
                    // matches the required relationship declared further down.
                    b.Property<Guid>("MaterialId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Modified")
                        .HasColumnType("TEXT");

                    // IsRequired makes Name a NOT NULL column. Strings without IsRequired in this
                    // model, such as ShortName or Description, stay nullable.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // The column that Up adds. Its plain int type and the absence of IsRequired
                    // still yield NOT NULL, because a non-nullable value type cannot hold null.
                    // That is why Up needs its default of 0.
                    b.Property<int>("OrderNumber")
                        .HasColumnType("INTEGER");

                    // Path is required like Name, so saving an image without a path fails at the
                    // database with a NOT NULL error.
                    b.Property<string>("Path")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Type is stored as a plain INTEGER. Nothing in this file maps it to names, so
                    // any meaning of its values lives in the model classes.
                    b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // An index on the foreign key, so loading all images of one Material does not
                    // scan the whole table.
                    b.HasIndex("MaterialId");

                    b.ToTable("DigitalImages");
                });

            // Join entity linking material types to the subtypes allowed for them. It has no Id of
            // its own: the pair of foreign keys is the key. Passing null as the navigation name in
            // the relationships below means the join rows expose no navigation back to either
            // dictionary.
            modelBuilder.Entity("Desktop.Model.CrossEntities.MaterialTypeMaterialSubtype", b =>
                {
                    b.Property<Guid>("MaterialSubtypeId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("MaterialTypeId")
                        .HasColumnType("TEXT");

                    // Composite primary key (MaterialSubtypeId, MaterialTypeId). A given
                    // subtype–type pair can appear at most once, but one subtype may be paired
                    // with several types.
                    b.HasKey("MaterialSubtypeId", "MaterialTypeId");

                    // The primary key already indexes lookups that start with MaterialSubtypeId.
                    // This extra index covers lookups by MaterialTypeId alone, such as listing the
                    // subtypes of one type.
                    b.HasIndex("MaterialTypeId");

                    b.ToTable("MaterialTypeMaterialSubtype");

                    // 27 seeded pairs, grouped by type: 15 for the first type Guid, 3 for the
                    // second, 2 for the third and 7 for the fourth. The subtype with Code 20 is
                    // paired with all four types, which is allowed because the key is the pair.
                    // Each Guid here must equal an Id seeded in MaterialSubtypeDictionary or
                    // MaterialTypeDictionary, or inserting the seed breaks the foreign keys.
                    // Anonymous objects let the seed set key columns directly.
                    b.HasData(
                        new
                        {
                            MaterialSubtypeId = new Guid("486db918-71af-4a0b-b704-8116acc13037"),
                            MaterialTypeId = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("754e4819-2d10-49cf-9267-2299ba346e33"),
                            MaterialTypeId = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("51a7236d-d8b7-4f79-bfe7-75c00eecc879"),
                            MaterialTypeId = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("af69b926-8841-4887-becc-18263638fc01"),
                            MaterialTypeId = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("39974bed-7f5c-4509-9336-997062d6f6a7"),
                            MaterialTypeId = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("d48c1651-16cb-45cf-82b4-e299c578063b"),
                            MaterialTypeId = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("be80abd5-3062-4277-ae2e-e4aea76c18a3"),
                            MaterialTypeId = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("8f58a185-66f0-44c3-9e8a-41205f36e150"),
                            MaterialTypeId = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("52081ef6-430e-499e-b68c-a1d72ed7c4ba"),
                            MaterialTypeId = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("757136ed-f68c-403c-94a0-94839734ef23"),
                            MaterialTypeId = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("0023e789-1e23-4dba-a138-6c08ae04c963"),
                            MaterialTypeId = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("650377f6-5680-47fd-925a-88c9c43e876f"),
                            MaterialTypeId = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("a1b31cd7-42f3-480b-a412-b0ea00dfb11a"),
                            MaterialTypeId = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("c8e2721f-3215-47bd-8a41-9d675f17df0a"),
                            MaterialTypeId = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("3e7d20b1-454c-4f16-8fe9-a1c9a4fb05da"),
                            MaterialTypeId = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("1e0f9840-4331-4c9f-b185-9d19177ba5c7"),
                            MaterialTypeId = new Guid("dbd5a9d7-e13d-4dc7-9588-5e0ae1db1e63")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("2aea2e4c-b05f-4a39-80dc-1b08d632ecd0"),
                            MaterialTypeId = new Guid("dbd5a9d7-e13d-4dc7-9588-5e0ae1db1e63")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("3e7d20b1-454c-4f16-8fe9-a1c9a4fb05da"),
                            MaterialTypeId = new Guid("dbd5a9d7-e13d-4dc7-9588-5e0ae1db1e63")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("ab89d43c-18b1-4002-a63a-5a67e2d7dad3"),
                            MaterialTypeId = new Guid("17c9cbfa-0c6e-4db6-a15c-b2a2bcf3c4d8")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("3e7d20b1-454c-4f16-8fe9-a1c9a4fb05da"),
                            MaterialTypeId = new Guid("17c9cbfa-0c6e-4db6-a15c-b2a2bcf3c4d8")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("14d4e1f8-ce05-4144-b35d-efa0395660dc"),
                            MaterialTypeId = new Guid("7781db48-7917-4bbc-82a5-255a581794f0")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("99e878e9-f404-4eb9-b32b-c5bcf50a250b"),
                            MaterialTypeId = new Guid("7781db48-7917-4bbc-82a5-255a581794f0")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("a00a347c-20d4-416b-bd89-afa766a6c8eb"),
                            MaterialTypeId = new Guid("7781db48-7917-4bbc-82a5-255a581794f0")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("ee3a1986-3043-4569-85ba-5b2fd50b52aa"),
                            MaterialTypeId = new Guid("7781db48-7917-4bbc-82a5-255a581794f0")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("aed0de58-5244-40e0-822d-d814acb3c442"),
                            MaterialTypeId = new Guid("7781db48-7917-4bbc-82a5-255a581794f0")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("e0e5f9ea-5f3c-4dc7-a4d8-1256bc65413a"),
                            MaterialTypeId = new Guid("7781db48-7917-4bbc-82a5-255a581794f0")
                        },
                        new
                        {
                            MaterialSubtypeId = new Guid("3e7d20b1-454c-4f16-8fe9-a1c9a4fb05da"),
                            MaterialTypeId = new Guid("7781db48-7917-4bbc-82a5-255a581794f0")
                        });
                });

            // Join entity listing which producer types may go with each material type. It is built
            // the same way as the subtype join: composite key, no own Id, and no navigations on
            // the join rows.
            modelBuilder.Entity("Desktop.Model.CrossEntities.MaterialTypeProducerType", b =>
                {
                    b.Property<Guid>("MaterialTypeId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ProducerTypeId")
                        .HasColumnType("TEXT");

                    // The key puts MaterialTypeId first, the reverse of the subtype join's order.
                    // So here the key covers lookups by material type, and the extra index below
                    // covers lookups by producer type.
                    b.HasKey("MaterialTypeId", "ProducerTypeId");

                    b.HasIndex("ProducerTypeId");

                    b.ToTable("MaterialTypeProducerType");

                    // 12 seeded pairs, three per material type. The first material type is paired
                    // with producer types Code 1, 2 and 3. The other three material types each get
                    // Codes 3, 4 and 5. Every Guid must match an Id seeded in
                    // MaterialTypeDictionary or ProducerTypeDictionary.
                    b.HasData(
                        new
                        {
                            MaterialTypeId = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2"),
                            ProducerTypeId = new Guid("206c869a-e159-4b6b-98df-06eec97b523d")
                        },
                        new
                        {
                            MaterialTypeId = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2"),
                            ProducerTypeId = new Guid("82afcbf3-4b80-4e7b-a59a-95958d374ba6")
                        },
                        new
                        {
                            MaterialTypeId = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2"),
                            ProducerTypeId = new Guid("5734875a-74c1-4852-8345-dd24b7c855c4")
                        },
                        new
                        {
                            MaterialTypeId = new Guid("dbd5a9d7-e13d-4dc7-9588-5e0ae1db1e63"),
                            ProducerTypeId = new Guid("5734875a-74c1-4852-8345-dd24b7c855c4")
                        },
                        new
                        {
                            MaterialTypeId = new Guid("dbd5a9d7-e13d-4dc7-9588-5e0ae1db1e63"),
                            ProducerTypeId = new Guid("8beb191f-1b39-43b5-97e5-f312e2e50105")
                        },
                        new
                        {
                            MaterialTypeId = new Guid("dbd5a9d7-e13d-4dc7-9588-5e0ae1db1e63"),
                            ProducerTypeId = new Guid("74c1c000-3107-490a-9cbc-249d4f397808")
                        },
                        new
                        {
                            MaterialTypeId = new Guid("17c9cbfa-0c6e-4db6-a15c-b2a2bcf3c4d8"),
                            ProducerTypeId = new Guid("5734875a-74c1-4852-8345-dd24b7c855c4")
                        },
                        new
                        {
                            MaterialTypeId = new Guid("17c9cbfa-0c6e-4db6-a15c-b2a2bcf3c4d8"),
                            ProducerTypeId = new Guid("8beb191f-1b39-43b5-97e5-f312e2e50105")
                        },
                        new
                        {
                            MaterialTypeId = new Guid("17c9cbfa-0c6e-4db6-a15c-b2a2bcf3c4d8"),
                            ProducerTypeId = new Guid("74c1c000-3107-490a-9cbc-249d4f397808")
                        },
                        new
                        {
                            MaterialTypeId = new Guid("7781db48-7917-4bbc-82a5-255a581794f0"),
                            ProducerTypeId = new Guid("5734875a-74c1-4852-8345-dd24b7c855c4")
                        },
                        new
                        {
                            MaterialTypeId = new Guid("7781db48-7917-4bbc-82a5-255a581794f0"),
                            ProducerTypeId = new Guid("8beb191f-1b39-43b5-97e5-f312e2e50105")
                        },
                        new
                        {
                            MaterialTypeId = new Guid("7781db48-7917-4bbc-82a5-255a581794f0"),
                            ProducerTypeId = new Guid("74c1c000-3107-490a-9cbc-249d4f397808")
                        });
                });

            // Campaign rows belong to a UserSession through UserSessionId, unlike the seeded
            // dictionaries, which are shared by all sessions. No HasData is given, so the table
            // starts empty and rows are created at run time.
            modelBuilder.Entity("Desktop.Model.Dictionaries.Campaign", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Created")
                        .HasColumnType("TEXT");

                    // Date is a non-nullable DateTime stored as TEXT, like Created and Modified,
                    // so every campaign row must carry a value.
                    b.Property<DateTime>("Date")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Modified")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ShortName")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("UserSessionId")
                        .HasColumnType("TEXT");

                    // Vrn is required for campaigns, just as for commissions. ShortName is
                    // optional.
                    b.Property<string>("Vrn")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // Indexes the owning session, so a session's campaigns can be fetched without
                    // a scan. Deleting the session cascades to them through the relationship
                    // declared below.
                    b.HasIndex("UserSessionId");

                    // The table name CampaignDictionary differs from the entity name Campaign. Raw
                    // SQL or other code that reads the database directly has to use this table
                    // name.
                    b.ToTable("CampaignDictionary");
                });

            // Commission has the same shape as Campaign minus Date and ShortName, and adds an
            // optional NameVP. It is also owned by a UserSession and deleted along with it.
            modelBuilder.Entity("Desktop.Model.Dictionaries.Commission", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Created")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Modified")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // NameVP is optional, so it may be null while Name may not.
                    b.Property<string>("NameVP")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("UserSessionId")
                        .HasColumnType("TEXT");

                    b.Property<string>("Vrn")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("UserSessionId");

                    b.ToTable("CommissionDictionary");
                });

            // Fixed dictionary with no owning session. Its four rows are seeded with Codes 0 to 3,
            // so Code here starts at 0 while the other int-coded dictionaries start at 1 or
            // higher.
            modelBuilder.Entity("Desktop.Model.Dictionaries.MaterialShape", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<int>("Code")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("Created")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Modified")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("MaterialShapeDictionary");

                    // Seed rows are matched between models by Id. Editing a Name or Code updates
                    // the row in place, while changing an Id appears as a delete plus an insert.
                    // Created and Modified are set to DateTime's minimum value with Unspecified
                    // kind, so seeded rows carry no real timestamps.
                    b.HasData(
                        new
                        {
                            Id = new Guid("16d2fa11-7eec-49dd-aad9-d129cc6b0a83"),
                            Code = 0,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Копия"
                        },
                        new
                        {
                            Id = new Guid("8d2c07c6-8df2-4628-809a-a88f3681f7f2"),
                            Code = 1,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Фотография"
                        },
                        new
                        {
                            Id = new Guid("47be09a7-e948-49d3-8b20-e91a248e8b75"),
                            Code = 2,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Макет"
                        },
                        new
                        {
                            Id = new Guid("c619cc5b-e596-4006-b3fe-37169bc18384"),
                            Code = 3,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Экземпляр"
                        });
                });

            // Fixed dictionary of material subtypes with no owning session. Which subtypes go with
            // which material type is decided only by the MaterialTypeMaterialSubtype join rows,
            // not by anything stored here.
            modelBuilder.Entity("Desktop.Model.Dictionaries.MaterialSubtype", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<int>("Code")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("Created")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Modified")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("MaterialSubtypeDictionary");

                    // 24 seeded rows. Codes run from 4 to 12 and then from 15 to 29, with 13 and
                    // 14 absent, so a row's Code cannot be derived from its position. Ids used by
                    // the join seed above must stay identical to the Ids here.
                    b.HasData(
                        new
                        {
                            Id = new Guid("486db918-71af-4a0b-b704-8116acc13037"),
                            Code = 4,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Брошюра"
                        },
                        new
                        {
                            Id = new Guid("754e4819-2d10-49cf-9267-2299ba346e33"),
                            Code = 5,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Буклет"
                        },
                        new
                        {
                            Id = new Guid("51a7236d-d8b7-4f79-bfe7-75c00eecc879"),
                            Code = 6,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Календарь"
                        },
                        new
                        {
                            Id = new Guid("af69b926-8841-4887-becc-18263638fc01"),
                            Code = 7,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Листовка"
                        },
                        new
                        {
                            Id = new Guid("39974bed-7f5c-4509-9336-997062d6f6a7"),
                            Code = 8,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Наклейка (стикер)"
                        },
                        new
                        {
                            Id = new Guid("d48c1651-16cb-45cf-82b4-e299c578063b"),
                            Code = 9,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Объявление"
                        },
                        new
                        {
                            Id = new Guid("be80abd5-3062-4277-ae2e-e4aea76c18a3"),
                            Code = 10,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Открытка (визитка)"
                        },
                        new
                        {
                            Id = new Guid("8f58a185-66f0-44c3-9e8a-41205f36e150"),
                            Code = 11,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Плакат (постер, афиша)"
                        },
                        new
                        {
                            Id = new Guid("52081ef6-430e-499e-b68c-a1d72ed7c4ba"),
                            Code = 12,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Приглашение"
                        },
                        new
                        {
                            Id = new Guid("757136ed-f68c-403c-94a0-94839734ef23"),
                            Code = 15,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Билборд (баннер, растяжка)"
                        },
                        new
                        {
                            Id = new Guid("0023e789-1e23-4dba-a138-6c08ae04c963"),
                            Code = 16,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Информационный бюллетень газетного формата"
                        },
                        new
                        {
                            Id = new Guid("650377f6-5680-47fd-925a-88c9c43e876f"),
                            Code = 17,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Конверт"
                        },
                        new
                        {
                            Id = new Guid("a1b31cd7-42f3-480b-a412-b0ea00dfb11a"),
                            Code = 18,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Письмо"
                        },
                        new
                        {
                            Id = new Guid("c8e2721f-3215-47bd-8a41-9d675f17df0a"),
                            Code = 19,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Приз (грамота благодарственное письмо и т.п.)"
                        },
                        new
                        {
                            Id = new Guid("3e7d20b1-454c-4f16-8fe9-a1c9a4fb05da"),
                            Code = 20,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Другой"
                        },
                        new
                        {
                            Id = new Guid("1e0f9840-4331-4c9f-b185-9d19177ba5c7"),
                            Code = 21,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Баннер"
                        },
                        new
                        {
                            Id = new Guid("2aea2e4c-b05f-4a39-80dc-1b08d632ecd0"),
                            Code = 22,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Видеоролик"
                        },
                        new
                        {
                            Id = new Guid("ab89d43c-18b1-4002-a63a-5a67e2d7dad3"),
                            Code = 23,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Аудиоролик"
                        },
                        new
                        {
                            Id = new Guid("14d4e1f8-ce05-4144-b35d-efa0395660dc"),
                            Code = 24,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Билборд (брандмауэр, баннер, растяжка)"
                        },
                        new
                        {
                            Id = new Guid("99e878e9-f404-4eb9-b32b-c5bcf50a250b"),
                            Code = 25,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Сувенир (магнит, значок и т.п.)"
                        },
                        new
                        {
                            Id = new Guid("a00a347c-20d4-416b-bd89-afa766a6c8eb"),
                            Code = 26,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Приз (медаль, кубок и т.п.)"
                        },
                        new
                        {
                            Id = new Guid("ee3a1986-3043-4569-85ba-5b2fd50b52aa"),
                            Code = 27,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Одежда (кепка, накидка, жилет, футболка, шарф, платок и т.п.)"
                        },
                        new
                        {
                            Id = new Guid("aed0de58-5244-40e0-822d-d814acb3c442"),
                            Code = 28,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Флаг, вымпел, шарик"
                        },
                        new
                        {
                            Id = new Guid("e0e5f9ea-5f3c-4dc7-a4d8-1256bc65413a"),
                            Code = 29,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Рекламная конструкция"
                        });
                });

            // Fixed dictionary of four material types with Codes 1 to 4. Material types are the
            // parent side of both join tables, so deleting one cascades to its join rows.
            modelBuilder.Entity("Desktop.Model.Dictionaries.MaterialType", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<int>("Code")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("Created")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Modified")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("MaterialTypeDictionary");

                    // These four Ids are the MaterialTypeId values used in both join seeds.
                    // Renaming a type is safe for the joins, but changing an Id here without
                    // changing them breaks their foreign keys.
                    b.HasData(
                        new
                        {
                            Id = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2"),
                            Code = 1,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Печатный агитационный материал"
                        },
                        new
                        {
                            Id = new Guid("dbd5a9d7-e13d-4dc7-9588-5e0ae1db1e63"),
                            Code = 2,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Аудиовизуальный агитационный материал"
                        },
                        new
                        {
                            Id = new Guid("17c9cbfa-0c6e-4db6-a15c-b2a2bcf3c4d8"),
                            Code = 3,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Агитационный аудиоматериал"
                        },
                        new
                        {
                            Id = new Guid("7781db48-7917-4bbc-82a5-255a581794f0"),
                            Code = 4,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Иной агитационный материал"
                        });
                });

            // Fixed dictionary of five producer types with Codes 1 to 5. They are linked to
            // material types only through the MaterialTypeProducerType join.
            modelBuilder.Entity("Desktop.Model.Dictionaries.ProducerType", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<int>("Code")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("Created")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Modified")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("ProducerTypeDictionary");

                    // Code 3 is paired with all four material types in the join seed, Codes 4 and
                    // 5 with three of them, and Codes 1 and 2 only with the first.
                    b.HasData(
                        new
                        {
                            Id = new Guid("206c869a-e159-4b6b-98df-06eec97b523d"),
                            Code = 1,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Полиграфическая организация"
                        },
                        new
                        {
                            Id = new Guid("82afcbf3-4b80-4e7b-a59a-95958d374ba6"),
                            Code = 2,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Индивидуальный предприниматель"
                        },
                        new
                        {
                            Id = new Guid("5734875a-74c1-4852-8345-dd24b7c855c4"),
                            Code = 3,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Участник избирательного, референдумного процесса"
                        },
                        new
                        {
                            Id = new Guid("8beb191f-1b39-43b5-97e5-f312e2e50105"),
                            Code = 4,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Иной изготовитель, физическое лицо"
                        },
                        new
                        {
                            Id = new Guid("74c1c000-3107-490a-9cbc-249d4f397808"),
                            Code = 5,
                            Created = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Modified = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            Name = "Иной изготовитель, юридическое лицо"
                        });
                });

            // Per-session dictionary like Campaign and Commission, but with a required string Code
            // instead of an int. It has no seed rows. Material refers to it as ProducerRegion.
            modelBuilder.Entity("Desktop.Model.Dictionaries.SubjectRF", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // Code is a required string here, while the seeded dictionaries use int codes.
                    // Code that compares codes across dictionaries cannot treat them as the same
                    // type.
                    b.Property<string>("Code")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Created")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Modified")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<Guid>("UserSessionId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("UserSessionId");

                    b.ToTable("SubjectRFDictionary");
                });

            // The central record, owned by one UserSession. Almost every descriptive field is
            // nullable, so a Material can be saved partly filled. The only non-nullable columns
            // besides the key are Created, Modified, OrderNumber and UserSessionId.
            modelBuilder.Entity("Desktop.Model.Material", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // Approved, IsAgent, IsValid, ManufacturedOnOwnEquipment and PaidFromFund are
                    // nullable bools. Each can be true, false or null, and null is distinct from
                    // false in queries.
                    b.Property<bool?>("Approved")
                        .HasColumnType("INTEGER");

                    b.Property<string>("BillNumber")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Created")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("DateContract")
                        .HasColumnType("TEXT");

                    b.Property<string>("DeclinedDataAndAppsInfo")
                        .HasColumnType("TEXT");

                    b.Property<string>("DeclinedLegalRequirementsInfo")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT");

                    b.Property<int?>("Edition")
                        .HasColumnType("INTEGER");

                    b.Property<bool?>("IsAgent")
                        .HasColumnType("INTEGER");

                    b.Property<bool?>("IsValid")
                        .HasColumnType("INTEGER");

                    b.Property<bool?>("ManufacturedOnOwnEquipment")
                        .HasColumnType("INTEGER");

                    // MaterialShapeId, MaterialSubtypeId and MaterialTypeId are nullable Guids
                    // referring to the seeded dictionaries. Nothing in this model forces the
                    // chosen subtype to be one the join table pairs with the chosen type.
                    b.Property<Guid?>("MaterialShapeId")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("MaterialSubtypeId")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("MaterialTypeId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Modified")
                        .HasColumnType("TEXT");

                    b.Property<string>("NumberContract")
                        .HasColumnType("TEXT");

                    // Material's own OrderNumber is already part of the model. Up adds only the
                    // DigitalImages column, so this one is not created by this migration.
                    b.Property<int>("OrderNumber")
                        .HasColumnType("INTEGER");

                    b.Property<bool?>("PaidFromFund")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("PaymentDate")
                        .HasColumnType("TEXT");

                    // A nullable decimal stored in a TEXT column, so the database holds the price
                    // as text rather than as a number.
                    b.Property<decimal?>("Price")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProducerAddress")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProducerInn")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProducerLastName")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProducerMiddleName")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProducerName")
                        .HasColumnType("TEXT");

                    // Nullable foreign key into SubjectRFDictionary. Its navigation is named
                    // ProducerRegion, not SubjectRF, in the relationship below.
                    b.Property<Guid?>("ProducerRegionId")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ProducerTypeId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("ReleaseDate")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("UserSessionId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // One index per foreign key column: the five optional dictionary references
                    // plus the owning session. This keeps lookups and deletes on those tables from
                    // scanning Materials.
                    b.HasIndex("MaterialShapeId");

                    b.HasIndex("MaterialSubtypeId");

                    b.HasIndex("MaterialTypeId");

                    b.HasIndex("ProducerRegionId");

                    b.HasIndex("ProducerTypeId");

                    b.HasIndex("UserSessionId");

                    b.ToTable("Materials");
                });

            // The root owner: materials and the per-session dictionaries all point to it with
            // cascading deletes. It in turn points at one Campaign and one Commission as its
            // candidate entries.
            modelBuilder.Entity("Desktop.Model.UserSession", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // Nullable, so a session with no ArchiveDate has simply never been given one.
                    b.Property<DateTime?>("ArchiveDate")
                        .HasColumnType("TEXT");

                    // CandidateCampaignId and CandidateCommissionId are optional references to
                    // rows that usually belong to this same session, forming a cycle with
                    // Campaign.UserSessionId and Commission.UserSessionId.
                    b.Property<Guid?>("CandidateCampaignId")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("CandidateCommissionId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Created")
                        .HasColumnType("TEXT");

                    b.Property<bool?>("IsAgent")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("Modified")
                        .HasColumnType("TEXT");

                    b.Property<string>("Participant")
                        .HasColumnType("TEXT");

                    b.Property<string>("Position")
                        .HasColumnType("TEXT");

                    b.Property<string>("SubmitName")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // Unique indexes make these one-to-one: a given Campaign, or a given
                    // Commission, can be the candidate of at most one UserSession.
                    b.HasIndex("CandidateCampaignId")
                        .IsUnique();

                    b.HasIndex("CandidateCommissionId")
                        .IsUnique();

                    b.ToTable("UserSessions");
                });

            // Second pass over DigitalImage, adding its relationship now that all entities have
            // been declared. Splitting keys and properties from relationships this way lets every
            // relationship refer to entities already defined above.
            modelBuilder.Entity("Desktop.Model.Abstract.DigitalImage", b =>
                {
                    // Required relationship with cascade delete: deleting a Material deletes all
                    // of its DigitalImages. The inverse collection on Material is called Images.
                    b.HasOne("Desktop.Model.Material", "Material")
                        .WithMany("Images")
                        .HasForeignKey("MaterialId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Material");
                });

            // Both sides of the join cascade, so deleting either a subtype or a type also removes
            // every pairing row that mentions it.
            modelBuilder.Entity("Desktop.Model.CrossEntities.MaterialTypeMaterialSubtype", b =>
                {
                    b.HasOne("Desktop.Model.Dictionaries.MaterialSubtype", null)
                        .WithMany()
                        .HasForeignKey("MaterialSubtypeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Desktop.Model.Dictionaries.MaterialType", null)
                        .WithMany()
                        .HasForeignKey("MaterialTypeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Same cascade rule as the subtype join: removing a material type or a producer type
            // deletes their pairing rows.
            modelBuilder.Entity("Desktop.Model.CrossEntities.MaterialTypeProducerType", b =>
                {
                    b.HasOne("Desktop.Model.Dictionaries.MaterialType", null)
                        .WithMany()
                        .HasForeignKey("MaterialTypeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Desktop.Model.Dictionaries.ProducerType", null)
                        .WithMany()
                        .HasForeignKey("ProducerTypeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Each Campaign must have a UserSession and is deleted with it. WithMany() with no
            // name means UserSession has no collection of its campaigns.
            modelBuilder.Entity("Desktop.Model.Dictionaries.Campaign", b =>
                {
                    b.HasOne("Desktop.Model.UserSession", "UserSession")
                        .WithMany()
                        .HasForeignKey("UserSessionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("UserSession");
                });

            // Commission follows the same rule: it requires a session and is deleted when that
            // session is deleted.
            modelBuilder.Entity("Desktop.Model.Dictionaries.Commission", b =>
                {
                    b.HasOne("Desktop.Model.UserSession", "UserSession")
                        .WithMany()
                        .HasForeignKey("UserSessionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("UserSession");
                });

            // SubjectRF rows are deleted with their session too. A Material's ProducerRegion can
            // therefore point only at regions whose session still exists.
            modelBuilder.Entity("Desktop.Model.Dictionaries.SubjectRF", b =>
                {
                    b.HasOne("Desktop.Model.UserSession", "UserSession")
                        .WithMany()
                        .HasForeignKey("UserSessionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("UserSession");
                });

            // Material's five dictionary relationships are optional and set no OnDelete, so EF's
            // default for optional relationships applies. The database does not null or delete
            // anything when a referenced dictionary row is removed. Only UserSession is required
            // and cascades.
            modelBuilder.Entity("Desktop.Model.Material", b =>
                {
                    // The navigation names given here, such as MaterialShape and ProducerRegion,
                    // are the properties the Navigation calls below refer to. They must match the
                    // Material class.
                    b.HasOne("Desktop.Model.Dictionaries.MaterialShape", "MaterialShape")
                        .WithMany()
                        .HasForeignKey("MaterialShapeId");

                    b.HasOne("Desktop.Model.Dictionaries.MaterialSubtype", "MaterialSubtype")
                        .WithMany()
                        .HasForeignKey("MaterialSubtypeId");

                    b.HasOne("Desktop.Model.Dictionaries.MaterialType", "MaterialType")
                        .WithMany()
                        .HasForeignKey("MaterialTypeId");

                    b.HasOne("Desktop.Model.Dictionaries.SubjectRF", "ProducerRegion")
                        .WithMany()
                        .HasForeignKey("ProducerRegionId");

                    b.HasOne("Desktop.Model.Dictionaries.ProducerType", "ProducerType")
                        .WithMany()
                        .HasForeignKey("ProducerTypeId");

                    // Required ownership: deleting a UserSession deletes its Materials, and
                    // through the Material→DigitalImage cascade also their images. The inverse
                    // collection on UserSession is Materials.
                    b.HasOne("Desktop.Model.UserSession", "UserSession")
                        .WithMany("Materials")
                        .HasForeignKey("UserSessionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Navigation calls register the reference properties declared by the HasOne
                    // calls above. Each name must match one used in those calls.
                    b.Navigation("MaterialShape");

                    b.Navigation("MaterialSubtype");

                    b.Navigation("MaterialType");

                    b.Navigation("ProducerRegion");

                    b.Navigation("ProducerType");

                    b.Navigation("UserSession");
                });

            // UserSession owns the foreign keys to its candidate Campaign and Commission, so the
            // dependent type is named explicitly in HasForeignKey. A one-to-one relationship
            // cannot otherwise tell which side holds the key.
            modelBuilder.Entity("Desktop.Model.UserSession", b =>
                {
                    // SetNull rather than cascade: deleting a Campaign clears CandidateCampaignId
                    // on the session but keeps the session. A cascade here, combined with the
                    // session-to-campaign cascade, would delete in both directions.
                    b.HasOne("Desktop.Model.Dictionaries.Campaign", "CandidateCampaign")
                        .WithOne()
                        .HasForeignKey("Desktop.Model.UserSession", "CandidateCampaignId")
                        .OnDelete(DeleteBehavior.SetNull);

                    // Same as the campaign link: deleting a Commission only nulls
                    // CandidateCommissionId on the session that points at it.
                    b.HasOne("Desktop.Model.Dictionaries.Commission", "CandidateCommission")
                        .WithOne()
                        .HasForeignKey("Desktop.Model.UserSession", "CandidateCommissionId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("CandidateCampaign");

                    b.Navigation("CandidateCommission");
                });

            // Registers the Images collection declared by WithMany("Images") in the DigitalImage
            // relationship. It is placed after all relationships because it needs that
            // relationship to exist.
            modelBuilder.Entity("Desktop.Model.Material", b =>
                {
                    b.Navigation("Images");
                });

            // Registers the Materials collection from the Material→UserSession relationship. It is
            // the last step, run once every relationship it depends on has been declared.
            modelBuilder.Entity("Desktop.Model.UserSession", b =>
                {
                    b.Navigation("Materials");
                });
        }
    }
}
