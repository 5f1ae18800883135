/*
 * Seeds the fixed reference tables through Entity Framework Core's HasData: material shapes,
 * material subtypes, producer types, material types and customer types. It also seeds the two join
 * tables that tie each material type to its allowed subtypes and producer types. Each row carries
 * a hard-coded Guid key. The join rows reuse those keys by reading the Id of local objects built
 * earlier in the same method, so every link points at a row seeded here.
 * StorageContext.OnModelCreating calls the single method after declaring the many-to-many
 * relationships. The seed therefore becomes part of the model and reaches the database through
 * migrations or EnsureCreated, not through SaveChanges.
 */
using Desktop.Model;
using Desktop.Model.CrossEntities;
using Desktop.Model.Dictionaries;
using Microsoft.EntityFrameworkCore;
using System;

namespace Desktop.Storage.ModelBuilderActions;

/// <summary>
/// Holds no state; its one method only adds configuration to the ModelBuilder it receives and
/// writes nothing to the database itself.
/// </summary>
public static class DataPresets
{
    /// <summary>
    /// Инициализация первоначальных данных для таблиц-справочников и связанных им таблиц
    /// </summary>
    /// <param name="modelBuilder">Строитель моделей</param>
    public static void StaticDictionaryData(ModelBuilder modelBuilder)
    {
        #region Форма агитационного материала
        // Shapes are seeded inline, without locals, because no join row below refers to them;
        // their codes run 0 to 3, one per shape.
        modelBuilder.Entity<MaterialShape>().HasData(new[]
        {
            new MaterialShape
            {
                // HasData needs explicit key values, even for keys the database would otherwise
                // generate. Fixed Guids keep the seeded rows identical each time the model is
                // built, so changing a Guid shows up in the next migration as a delete of the old
                // row and an insert of a new one.
                Id = new Guid("16d2fa11-7eec-49dd-aad9-d129cc6b0a83"),
                Code = 0,
                Name = "Копия",
            },
            new MaterialShape
            {
                Id = new Guid("8d2c07c6-8df2-4628-809a-a88f3681f7f2"),
                Code = 1,
                Name = "Фотография",
            },
            new MaterialShape
            {
                Id = new Guid("47be09a7-e948-49d3-8b20-e91a248e8b75"),
                Code = 2,
                Name = "Макет",
            },
            new MaterialShape
            {
                Id = new Guid("c619cc5b-e596-4006-b3fe-37169bc18384"),
                Code = 3,
                Name = "Экземпляр",
            }
        });
        #endregion

        #region Вид агитационного материала
        // Subtypes are kept in locals because each one is used twice: once in the MaterialSubtype
        // seed and again, by Id, in the MaterialTypeMaterialSubtype rows. Their codes run 4 to 12
        // and then 15 to 29, so a subtype's Code cannot be derived from its position in the list.
        var brochureMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("486db918-71af-4a0b-b704-8116acc13037"),
            Code = 4,
            Name = "Брошюра",
        };

        var bookletMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("754e4819-2d10-49cf-9267-2299ba346e33"),
            Code = 5,
            Name = "Буклет",
        };

        var calendarMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("51a7236d-d8b7-4f79-bfe7-75c00eecc879"),
            Code = 6,
            Name = "Календарь",
        };

        var flyerMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("af69b926-8841-4887-becc-18263638fc01"),
            Code = 7,
            Name = "Листовка",
        };

        var stickerMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("39974bed-7f5c-4509-9336-997062d6f6a7"),
            Code = 8,
            Name = "Наклейка (стикер)",
        };

        var announcementMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("d48c1651-16cb-45cf-82b4-e299c578063b"),
            Code = 9,
            Name = "Объявление",
        };

        var cardMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("be80abd5-3062-4277-ae2e-e4aea76c18a3"),
            Code = 10,
            Name = "Открытка (визитка)",
        };

        var posterMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("8f58a185-66f0-44c3-9e8a-41205f36e150"),
            Code = 11,
            Name = "Плакат (постер, афиша)",
        };

        var inviteMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("52081ef6-430e-499e-b68c-a1d72ed7c4ba"),
            Code = 12,
            Name = "Приглашение",
        };

        // This billboard subtype (code 15) is linked only to the printed material type, while the
        // similarly named outdoor billboard subtype (code 24) is linked only to the "other" type;
        // the two rows are told apart by Id and Code, not by name.
        var billboardMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("757136ed-f68c-403c-94a0-94839734ef23"),
            Code = 15,
            Name = "Билборд (баннер, растяжка)",
        };

        var newsletterMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("0023e789-1e23-4dba-a138-6c08ae04c963"),
            Code = 16,
            Name = "Информационный бюллетень газетного формата",
        };

        var envelopeMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("650377f6-5680-47fd-925a-88c9c43e876f"),
            Code = 17,
            Name = "Конверт",
        };

        var letterMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("a1b31cd7-42f3-480b-a412-b0ea00dfb11a"),
            Code = 18,
            Name = "Письмо",
        };

        // This prize subtype (certificates, letters of thanks, code 19) belongs to the printed
        // type, while the medal and cup prize (code 26) belongs to the "other" type.
        var awardMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("c8e2721f-3215-47bd-8a41-9d675f17df0a"),
            Code = 19,
            Name = "Приз (грамота благодарственное письмо и т.п.)",
        };

        // The "other" subtype is the one row linked to all four material types, so re-keying it
        // changes four join rows.
        var otherMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("3e7d20b1-454c-4f16-8fe9-a1c9a4fb05da"),
            Code = 20,
            Name = "Другой",
        };

        // Banner (code 21) is linked to the audiovisual type and not to printed, unlike the
        // billboard subtype with code 15.
        var bannerMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("1e0f9840-4331-4c9f-b185-9d19177ba5c7"),
            Code = 21,
            Name = "Баннер",
        };
        
        var videoMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("2aea2e4c-b05f-4a39-80dc-1b08d632ecd0"),
            Code = 22,
            Name = "Видеоролик",
        };

        // Audio clip is the only subtype specific to the audio material type; that type's second
        // link is the shared "other" subtype.
        var audioMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("ab89d43c-18b1-4002-a63a-5a67e2d7dad3"),
            Code = 23,
            Name = "Аудиоролик",
        };

        var outdoorBillboardMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("14d4e1f8-ce05-4144-b35d-efa0395660dc"),
            Code = 24,
            Name = "Билборд (брандмауэр, баннер, растяжка)",
        };

        // Souvenir, medal, clothing, flag and advertising structure (codes 25 to 29), together
        // with the outdoor billboard, belong only to the "other" material type.
        var souvenirMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("99e878e9-f404-4eb9-b32b-c5bcf50a250b"),
            Code = 25,
            Name = "Сувенир (магнит, значок и т.п.)",
        };

        var medalMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("a00a347c-20d4-416b-bd89-afa766a6c8eb"),
            Code = 26,
            Name = "Приз (медаль, кубок и т.п.)",
        };

        var clothesMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("ee3a1986-3043-4569-85ba-5b2fd50b52aa"),
            Code = 27,
            Name = "Одежда (кепка, накидка, жилет, футболка, шарф, платок и т.п.)",
        };

        var flagMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("aed0de58-5244-40e0-822d-d814acb3c442"),
            Code = 28,
            Name = "Флаг, вымпел, шарик",
        };

        var advertStructureMaterialSubtype = new MaterialSubtype()
        {
            Id = new Guid("e0e5f9ea-5f3c-4dc7-a4d8-1256bc65413a"),
            Code = 29,
            Name = "Рекламная конструкция",
        };

        // All 24 subtype locals are passed here. A subtype built above but left out of this array
        // would still be referenced by Id from a join row, and that link would point at a key no
        // seeded subtype row holds.
        modelBuilder.Entity<MaterialSubtype>().HasData(new[]
        {
            brochureMaterialSubtype, bookletMaterialSubtype, calendarMaterialSubtype, flyerMaterialSubtype,
            stickerMaterialSubtype, announcementMaterialSubtype, cardMaterialSubtype, posterMaterialSubtype,
            inviteMaterialSubtype, billboardMaterialSubtype, newsletterMaterialSubtype, envelopeMaterialSubtype,
            letterMaterialSubtype, awardMaterialSubtype, otherMaterialSubtype, bannerMaterialSubtype,
            videoMaterialSubtype, audioMaterialSubtype, outdoorBillboardMaterialSubtype, souvenirMaterialSubtype,
            medalMaterialSubtype, clothesMaterialSubtype, flagMaterialSubtype, advertStructureMaterialSubtype
        });
        #endregion

        #region Вид лица, изготовившего агитационный материал
        // Producer type codes run 1 to 5. The printing organization and the individual
        // entrepreneur are linked only to the printed material type.
        var printingOrganization = new ProducerType()
        {
            Id = new Guid("206c869a-e159-4b6b-98df-06eec97b523d"),
            Code = 1,
            Name = "Полиграфическая организация",
        };

        var businessman = new ProducerType()
        {
            Id = new Guid("82afcbf3-4b80-4e7b-a59a-95958d374ba6"),
            Code = 2,
            Name = "Индивидуальный предприниматель",
        };

        // The election or referendum participant is the one producer type linked to all four
        // material types.
        var participant = new ProducerType()
        {
            Id = new Guid("5734875a-74c1-4852-8345-dd24b7c855c4"),
            Code = 3,
            Name = "Участник избирательного, референдумного процесса",
        };

        // The other natural person and the other legal entity are linked to the audiovisual, audio
        // and "other" types, but not to printed material.
        var otherPerson = new ProducerType()
        {
            Id = new Guid("8beb191f-1b39-43b5-97e5-f312e2e50105"),
            Code = 4,
            Name = "Иной изготовитель, физическое лицо",
        };

        var otherLegalEntity = new ProducerType()
        {
            Id = new Guid("74c1c000-3107-490a-9cbc-249d4f397808"),
            Code = 5,
            Name = "Иной изготовитель, юридическое лицо",
        };

        // As with subtypes, the five locals are seeded here and then referenced by Id in the
        // MaterialTypeProducerType rows.
        modelBuilder.Entity<ProducerType>().HasData(new[]
        {
            printingOrganization, businessman, participant, otherPerson, otherLegalEntity,
        });
        #endregion

        #region Вид агитационного материала
        // Material types are the left side of both join tables. Their codes run 1 to 4, and each
        // of the four appears in both link sets below.
        var printedType = new MaterialType()
        {
            Id = new Guid("f3ec8386-8908-4188-bbbc-ae108208ddc2"),
            Code = 1,
            Name = "Печатный агитационный материал",
        };

        var audioVisual = new MaterialType()
        {
            Id = new Guid("dbd5a9d7-e13d-4dc7-9588-5e0ae1db1e63"),
            Code = 2,
            Name = "Аудиовизуальный агитационный материал",
        };

        var audio = new MaterialType()
        {
            Id = new Guid("17c9cbfa-0c6e-4db6-a15c-b2a2bcf3c4d8"),
            Code = 3,
            Name = "Агитационный аудиоматериал",
        };

        var otherType = new MaterialType()
        {
            Id = new Guid("7781db48-7917-4bbc-82a5-255a581794f0"),
            Code = 4,
            Name = "Иной агитационный материал",
        };

        modelBuilder.Entity<MaterialType>().HasData(new[]
        {
            printedType, audioVisual, audio, otherType
        });
        #endregion

        #region Вид лица, заказавшего изготовление агитационного материала
        // Customer types use codes 0 to 2 and appear in no join row here, so their locals are only
        // gathered into the array below.
        var customerParticipantType = new CustomerType
        {
            Id = new Guid("3359f01d-591f-4d5b-88ff-6391b5dfd557"),
            Code = 0,
            Name = "Участник избирательного, референдумного процесса",
        };

        var customerLegalType = new CustomerType
        {
            Id = new Guid("fb001846-2da2-430d-91c9-d8819ecce645"),
            Code = 1,
            Name = "Юридическое лицо",
        };

        var customerPersonType = new CustomerType()
        {
            Id = new Guid("806fa348-d5ae-4f9b-866f-50809a471091"),
            Code = 2,
            Name = "Физическое лицо",
        };

        modelBuilder.Entity<CustomerType>().HasData(new[]
        {
            customerParticipantType, customerLegalType, customerPersonType,
        });
        #endregion

        #region Кросс-сущности
        //Заполнение связи для вида агитационных материалов и формы агит. материала.
        modelBuilder.Entity<MaterialTypeMaterialSubtype>().HasData(new[]
        {
            new MaterialTypeMaterialSubtype
            {
                // Join rows name only the two foreign keys, because HasData cannot follow
                // navigation properties to seed related rows. The rows are grouped by material
                // type: 15 for printed, 3 for audiovisual, 2 for audio and 7 for "other", 27 in
                // total, with each type–subtype pair listed once.
                MaterialTypeId = printedType.Id,
                MaterialSubtypeId = brochureMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = printedType.Id,
                MaterialSubtypeId = bookletMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = printedType.Id,
                MaterialSubtypeId = calendarMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = printedType.Id,
                MaterialSubtypeId = flyerMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = printedType.Id,
                MaterialSubtypeId = stickerMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = printedType.Id,
                MaterialSubtypeId = announcementMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = printedType.Id,
                MaterialSubtypeId = cardMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = printedType.Id,
                MaterialSubtypeId = posterMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = printedType.Id,
                MaterialSubtypeId = inviteMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = printedType.Id,
                MaterialSubtypeId = billboardMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = printedType.Id,
                MaterialSubtypeId = newsletterMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = printedType.Id,
                MaterialSubtypeId = envelopeMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = printedType.Id,
                MaterialSubtypeId = letterMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = printedType.Id,
                MaterialSubtypeId = awardMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = printedType.Id,
                MaterialSubtypeId = otherMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = audioVisual.Id,
                MaterialSubtypeId = bannerMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = audioVisual.Id,
                MaterialSubtypeId = videoMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = audioVisual.Id,
                MaterialSubtypeId = otherMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = audio.Id,
                MaterialSubtypeId = audioMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = audio.Id,
                MaterialSubtypeId = otherMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = otherType.Id,
                MaterialSubtypeId = outdoorBillboardMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = otherType.Id,
                MaterialSubtypeId = souvenirMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = otherType.Id,
                MaterialSubtypeId = medalMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = otherType.Id,
                MaterialSubtypeId = clothesMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = otherType.Id,
                MaterialSubtypeId = flagMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = otherType.Id,
                MaterialSubtypeId = advertStructureMaterialSubtype.Id
            },
            new MaterialTypeMaterialSubtype
            {
                MaterialTypeId = otherType.Id,
                MaterialSubtypeId = otherMaterialSubtype.Id
            },
        });

        //Заполнение связи со справочником вида лица, изготовившего агит. материал
        modelBuilder.Entity<MaterialTypeProducerType>().HasData(new[]
        {
            new MaterialTypeProducerType
            {
                // Twelve producer links follow. Printed material takes the printing organization,
                // the individual entrepreneur and the participant. Each of the audiovisual, audio
                // and "other" types takes the participant, the other natural person and the other
                // legal entity.
                MaterialTypeId = printedType.Id,
                ProducerTypeId = printingOrganization.Id
            },
            new MaterialTypeProducerType
            {
                MaterialTypeId = printedType.Id,
                ProducerTypeId = businessman.Id
            },
            new MaterialTypeProducerType
            {
                MaterialTypeId = printedType.Id,
                ProducerTypeId = participant.Id
            },
            new MaterialTypeProducerType
            {
                MaterialTypeId = audioVisual.Id,
                ProducerTypeId = participant.Id
            },
            new MaterialTypeProducerType
            {
                MaterialTypeId = audioVisual.Id,
                ProducerTypeId = otherPerson.Id
            },
            new MaterialTypeProducerType
            {
                MaterialTypeId = audioVisual.Id,
                ProducerTypeId = otherLegalEntity.Id
            },
            new MaterialTypeProducerType
            {
                MaterialTypeId = audio.Id,
                ProducerTypeId = participant.Id
            },
            new MaterialTypeProducerType
            {
                MaterialTypeId = audio.Id,
                ProducerTypeId = otherPerson.Id
            },
            new MaterialTypeProducerType
            {
                MaterialTypeId = audio.Id,
                ProducerTypeId = otherLegalEntity.Id
            },
            new MaterialTypeProducerType
            {
                MaterialTypeId = otherType.Id,
                ProducerTypeId = participant.Id
            },
            new MaterialTypeProducerType
            {
                MaterialTypeId = otherType.Id,
                ProducerTypeId = otherPerson.Id
            },
            new MaterialTypeProducerType
            {
                MaterialTypeId = otherType.Id,
                ProducerTypeId = otherLegalEntity.Id
            },
        });
        #endregion
    }
}
