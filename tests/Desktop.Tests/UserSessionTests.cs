/*
 * Drives the session routes end to end. It covers making sessions from a list file or from a
 * stored campaign, listing and reading them, saving whole sessions and single materials, producer
 * suggestions, copying and deleting, and opening a stored file. Sessions come from
 * AppFixture.NewSession or SessionWithMaterials and are read back through GetUserSession, so each
 * assertion checks what the database and the UserSessions folder hold after a call. The database
 * is shared with the other test classes. So the tests take counts before a call or look up their
 * own ids, rather than expecting an empty store.
 */
using Xunit;

namespace Desktop.Tests;

[Collection("app")]
public class UserSessionTests
{
    private readonly AppFixture _app;

    public UserSessionTests(AppFixture app) => _app = app;

    [Fact]
    public async Task ImportDictionariesMakesASessionWithItsLists()
    {
        var session = await _app.NewSession();
        var id = session.GetProperty("id").GetString();

        var commissions = (await _app.Get("Dictionaries/FetchCommissionDictionary?sid=" + id)).EnumerateArray().ToDictionary(c => c.GetProperty("vrn").GetString());
        // When the list gives NAMIKVIN, it becomes nameVP unchanged.
        Assert.Equal("избирательную комиссию города", commissions["100"].GetProperty("nameVP").GetString());
        // Entry 101 has no NAMIKVIN. From KOLMAN 3, NUMOKR 5 and NAMOKR the program builds the
        // whole district commission name, and builds nameVP from the same parts.
        Assert.Equal("Окружная избирательная комиссия 3 – мандатного избирательного округа № 5 Северный 3 – мандатный избирательный округ", commissions["101"].GetProperty("name").GetString());
        Assert.StartsWith("окружную избирательную комиссию 3", commissions["101"].GetProperty("nameVP").GetString());
        // Entry 102 takes its nameVP from OKR_NAMIKVN.
        Assert.Equal("ОИК 2 вин", commissions["102"].GetProperty("nameVP").GetString());

        var campaigns = (await _app.Get("Dictionaries/FetchCampaignDictionary?sid=" + id)).EnumerateArray().ToList();
        // Campaigns come back with entry 201 before entry 200. DATGOL becomes a date with the time
        // set to 12:00.
        Assert.Equal(new[] { "Выборы главы", "Выборы депутатов" }, campaigns.Select(c => c.GetProperty("name").GetString()));
        Assert.Equal(new DateTime(2026, 9, 13, 12, 0, 0), campaigns[1].GetProperty("date").GetDateTime());
        Assert.Contains(session.GetProperty("candidateCampaignId").GetString(), campaigns.Select(c => c.GetProperty("id").GetString()));
        // FetchAllCampaigns spans all sessions, and it includes this session's campaign row.
        Assert.Contains(campaigns[1].GetProperty("id").GetString(), (await _app.Get("Dictionaries/FetchAllCampaigns")).EnumerateArray().Select(c => c.GetProperty("id").GetString()));

        // Region codes come from SUBJCOD, in the order of the list file.
        Assert.Equal(new[] { "77", "78" }, (await _app.Get("Dictionaries/FetchSubjectRFDictionary?sid=" + id)).EnumerateArray().Select(r => r.GetProperty("code").GetString()));
    }

    /// <summary>
    /// Each input breaks the expected structure in a different way: the wrong root element, a
    /// region with no SUBJCOD, and a DATGOL written with dots.
    /// </summary>
    [Theory]
    [InlineData("<lists></lists>")]
    [InlineData("<objects><VI_ATE_HISTORY><NAMATE>Москва</NAMATE></VI_ATE_HISTORY></objects>")]
    [InlineData("<objects><VI_VIBORYREFER><NAMVIBOR>В</NAMVIBOR><KORNM>В</KORNM><VRN>1</VRN><DATGOL>13.09.2026</DATGOL></VI_VIBORYREFER></objects>")]
    public async Task AMalformedListFileIsRefusedAndNothingIsStored(string content)
    {
        // The count is taken first because other tests add sessions to the same database. A
        // refused import must leave the count unchanged.
        var before = (await _app.Get("UserSession/FetchUserSessions")).GetArrayLength();
        var path = _app.MakeDictionaryFile(content);

        var error = await _app.Fails(() => _app.Client.PostAsync("api/Transfer/ImportDictionaries?path=" + Uri.EscapeDataString(path), null));

        // When the exception reaches the test, its inner exception carries the program's message
        // for a file of the wrong structure.
        if (error != null) { Assert.Equal("Структура файла не соответствует ожидаемой", error.InnerException?.Message); }
        Assert.Equal(before, (await _app.Get("UserSession/FetchUserSessions")).GetArrayLength());
    }

    [Fact]
    public async Task CreateMakesASessionWithItsOwnCopyOfTheLists()
    {
        var source = (await _app.NewSession()).GetProperty("id").GetString();
        var campaign = (await _app.Get("Dictionaries/FetchCampaignDictionary?sid=" + source))[0];

        // Create copies the lists of the session that owns the campaign into a new session. So the
        // chosen campaign has the same name but a new id, and all three commissions and both
        // regions are copied too.
        var created = await _app.Post("UserSession/Create?campaignId=" + campaign.GetProperty("id").GetString());
        var id = created.GetProperty("id").GetString();

        var copies = (await _app.Get("Dictionaries/FetchCampaignDictionary?sid=" + id)).EnumerateArray().ToList();
        Assert.Equal(2, copies.Count);
        var chosen = copies.Single(c => c.GetProperty("id").GetString() == created.GetProperty("candidateCampaignId").GetString());
        Assert.Equal(campaign.GetProperty("name").GetString(), chosen.GetProperty("name").GetString());
        Assert.NotEqual(campaign.GetProperty("id").GetString(), chosen.GetProperty("id").GetString());
        Assert.Equal(3, (await _app.Get("Dictionaries/FetchCommissionDictionary?sid=" + id)).GetArrayLength());
        Assert.Equal(2, (await _app.Get("Dictionaries/FetchSubjectRFDictionary?sid=" + id)).GetArrayLength());

        // An unknown campaign id ends in an error.
        await _app.Fails(() => _app.Client.PostAsync("api/UserSession/Create?campaignId=" + Guid.NewGuid(), null));
    }

    [Fact]
    public async Task SessionsAreListedUnarchivedAndNewestFirstAndAnUnknownOneIsAnError()
    {
        var older = (await _app.NewSession()).GetProperty("id").GetString();
        var newer = (await _app.NewSession()).GetProperty("id").GetString();
        var archived = (await _app.SessionWithMaterials()).GetProperty("id").GetString();
        // Exporting archives the third session, which must therefore be listed after both
        // unarchived ones.
        await _app.Post("Transfer/ExportNotice", new { userSessionId = archived, exportPath = Path.Combine(_app.WorkDir, "export"), notice = new { } });

        var ids = (await _app.Get("UserSession/FetchUserSessions")).EnumerateArray().Select(s => s.GetProperty("id").GetString()).ToList();
        // Unarchived sessions come newest first, and archived ones come after them.
        Assert.True(ids.IndexOf(newer) < ids.IndexOf(older));
        Assert.True(ids.IndexOf(older) < ids.IndexOf(archived));

        // An unknown id is an error, not an empty answer.
        await _app.Fails(() => _app.Client.GetAsync("api/UserSession/GetUserSession?id=" + Guid.NewGuid()));
    }

    [Fact]
    public async Task SaveUserSessionStoresMaterialsCustomersAndFilesOfEveryKind()
    {
        var session = await _app.SessionWithMaterials();
        var id = session.GetProperty("id").GetString();
        Assert.Equal("Москва", session.GetProperty("participantAddress").GetString());

        var first = AppFixture.Material(session, 1);
        // The price sent as the string 12,50 reads back as the decimal 12.5.
        Assert.Equal(12.5m, first.GetProperty("price").GetDecimal());
        Assert.Equal(new[] { "Сидоров", "ООО Ромашка" }, first.GetProperty("customers").EnumerateArray().Select(c => c.GetProperty("name").GetString()));
        // Stored paths have the form id/folder/name. Images go to Files, the file one byte over 4
        // MiB goes to BigFiles beside the tif, and the 16-byte clip goes to Files.
        Assert.Equal(new[] { id + "/Files/photo.png" }, AppFixture.Paths(first, "images"));
        Assert.Equal(new[] { id + "/BigFiles/scan.tif" }, AppFixture.Paths(first, "bigImages"));
        // The media paths are sorted because their order in the answer is not asserted.
        Assert.Equal(new[] { id + "/BigFiles/film.mp4", id + "/Files/clip.mp4" }, AppFixture.Paths(first, "mediaImages").Order());
        Assert.Equal(new[] { id + "/PaymentFiles/bill.pdf" }, AppFixture.Paths(first, "paymentsImages"));
        Assert.Equal(new[] { id + "/AgreementFiles/consent.pdf" }, AppFixture.Paths(first, "agreementsImages"));
        Assert.All(session.GetProperty("materials").EnumerateArray().SelectMany(m => AppFixture.Paths(m, "images")),
            p => Assert.True(File.Exists(Path.Combine(_app.RootDir, p))));

        // The first material loses its customer Сидоров, its clip and its bill, gets a new customer,
        // a second photo of a name already stored and one of an over-long name; the second
        // material goes and a third comes.
        var customers = first.GetProperty("customers").EnumerateArray().ToList();
        // The name is 250 characters plus .png. Joined with RootDir, the session id and a folder
        // name, it would pass 259 characters, so the program has to shorten it.
        var longName = new string('n', 250) + ".png";
        // A material, customer or file sent with its id is kept, one sent without an id is added,
        // and anything stored but not sent is removed. paymentsImages is not sent, so the bill
        // goes. The second material is sent without its id, so the old one goes and a new one
        // takes its place.
        Assert.True((await _app.Post("UserSession/SaveUserSession", new
        {
            id,
            candidateCampaignId = session.GetProperty("candidateCampaignId").GetString(),
            participant = "Петров",
            materials = new object[]
            {
                new
                {
                    // The material keeps its id. Only the second customer is sent back with its
                    // id, under a new name, so the first customer is dropped.
                    id = first.GetProperty("id").GetString(), userSessionId = id, isValid = true, orderNumber = 1, description = "Листовка 2",
                    customers = new object[]
                    {
                        new { id = customers[1].GetProperty("id").GetString(), name = "АО Ромашка", orderNumber = 1, typeId = AppFixture.CustomerLegal },
                        new { name = "Кузнецов", orderNumber = 2, typeId = AppFixture.CustomerPerson },
                    },
                    images = first.GetProperty("images").EnumerateArray().Select(f => (object)new { id = f.GetProperty("id").GetString(), path = f.GetProperty("path").GetString(), orderNumber = 1 })
                        .Append(new { path = _app.MakeFile("photo.png"), orderNumber = 2 }).Append(new { path = _app.MakeFile(longName), orderNumber = 3 }),
                    bigImages = first.GetProperty("bigImages"),
                    mediaImages = first.GetProperty("mediaImages").EnumerateArray().Where(f => f.GetProperty("path").GetString().EndsWith("film.mp4")),
                    agreementsImages = first.GetProperty("agreementsImages"),
                },
                new { userSessionId = id, orderNumber = 2, description = "Буклет" },
            }
        })).GetBoolean());

        var saved = await _app.Get("UserSession/GetUserSession?id=" + id);
        Assert.Equal("Петров", saved.GetProperty("participant").GetString());
        Assert.Equal(new[] { "Буклет", "Листовка 2" }, saved.GetProperty("materials").EnumerateArray().Select(m => m.GetProperty("description").GetString()).Order());
        var kept = AppFixture.Material(saved, 1);
        Assert.Equal(new[] { "АО Ромашка", "Кузнецов" }, kept.GetProperty("customers").EnumerateArray().Select(c => c.GetProperty("name").GetString()));
        var photos = AppFixture.Paths(kept, "images");
        Assert.Equal(3, photos.Length);
        // The new photo.png has the same name as the stored photo, so it is saved as photo
        // (1).png.
        Assert.Contains(id + "/Files/photo (1).png", photos);
        var trimmed = Assert.Single(photos, p => p.Contains("nnn"));
        // The long name is cut so that the full path is at most 259 characters, and it still ends
        // in n.png.
        Assert.True(Path.Combine(_app.RootDir, trimmed).Length <= 259 && trimmed.EndsWith("n.png"));
        Assert.Empty(AppFixture.Paths(kept, "paymentsImages"));
        // Files dropped from the lists are deleted from disk, not only from the database.
        Assert.False(File.Exists(Path.Combine(_app.RootDir, id, "PaymentFiles", "bill.pdf")));
        Assert.False(File.Exists(Path.Combine(_app.RootDir, id, "Files", "clip.mp4")));
    }

    [Fact]
    public async Task SaveMaterialAndDeclineNotes()
    {
        var session = await _app.SessionWithMaterials();
        var id = session.GetProperty("id").GetString();
        var second = AppFixture.Material(session, 2).GetProperty("id").GetString();

        // SaveMaterial answers the material id: a new id for a material sent without one, and the
        // same id when it updates an existing material.
        var added = (await _app.Post("UserSession/SaveMaterial", new { userSessionId = id, orderNumber = 3, description = "Календарь", customers = new[] { new { name = "Сидоров", orderNumber = 1 } } })).GetString();
        // Sending an empty customers array removes the customer stored by the call before.
        Assert.Equal(added, (await _app.Post("UserSession/SaveMaterial", new { id = added, userSessionId = id, orderNumber = 3, description = "Календарь", customers = new object[0] })).GetString());
        Assert.Equal(second, (await _app.Post("UserSession/SaveMaterial", new { id = second, userSessionId = id, orderNumber = 2, description = "Плакат 2" })).GetString());
        // SaveDeclinedMaterialInfo also answers the material id. The legal-requirements note is
        // read back below.
        Assert.Equal(second, (await _app.Post("UserSession/SaveDeclinedMaterialInfo", new { materialId = second, declinedDataAndAppsInfo = "нет данных", declinedLegalRequirementsInfo = "нет подписи" })).GetString());

        var saved = await _app.Get("UserSession/GetUserSession?id=" + id);
        Assert.Equal(added, AppFixture.Material(saved, 3).GetProperty("id").GetString());
        Assert.Equal(0, AppFixture.Material(saved, 3).GetProperty("customers").GetArrayLength());
        Assert.Equal("Плакат 2", AppFixture.Material(saved, 2).GetProperty("description").GetString());
        Assert.Equal("нет подписи", AppFixture.Material(saved, 2).GetProperty("declinedLegalRequirementsInfo").GetString());

        // A material id that is not stored ends in an error.
        await _app.Fails(() => _app.Client.PostAsync("api/UserSession/SaveDeclinedMaterialInfo", System.Net.Http.Json.JsonContent.Create(new { materialId = Guid.NewGuid() })));
    }

    [Fact]
    public async Task ProducerSuggestionsGiveTheNewestOfEachProducer()
    {
        var session = await _app.SessionWithMaterials();
        var id = session.GetProperty("id").GetString();
        var first = AppFixture.Material(session, 1).GetProperty("id").GetString();
        // A unique producer name keeps rows that other tests wrote to the shared database out of
        // the filter below.
        var name = "Производитель" + Guid.NewGuid().ToString("N");
        await _app.Post("UserSession/SaveMaterial", new { userSessionId = id, orderNumber = 3, producerName = " " + name, producerLastName = "Старый", producerInn = "1" });
        var newest = (await _app.Post("UserSession/SaveMaterial", new { userSessionId = id, orderNumber = 4, producerName = name + " ", producerLastName = "Новый", producerInn = "2", producerRegionId = session.GetProperty("participantRegionId").GetString() })).GetString();
        // The program trims the spaces at either end, so all three saves have the same producer
        // name. Two saves share the old last name: of those, INN 3 (the newer) is suggested and
        // INN 1 is not, alongside INN 2 for the new last name.
        await _app.Post("UserSession/SaveMaterial", new { userSessionId = id, orderNumber = 5, producerName = name, producerLastName = "Старый", producerInn = "3" });

        var byName = (await _app.Get("Dictionaries/FetchAllProducerInfo")).EnumerateArray().Where(p => p.GetProperty("producerName").GetString() == name)
            .OrderBy(p => p.GetProperty("producerInn").GetString()).ToList();
        Assert.Equal(new[] { "2", "3" }, byName.Select(p => p.GetProperty("producerInn").GetString()));
        // The producer region is given by its code. It is 77 because the region came from the
        // first entry in the list.
        Assert.Equal("77", byName[0].GetProperty("producerRegion").GetString());

        // materialToExclude leaves out the given material, so the newest last name is missing,
        // while the old last name still comes from the other saves.
        var byLastName = (await _app.Get("Dictionaries/FetchAllProducerLastNamsesInfo?materialToExclude=" + newest)).EnumerateArray().Select(p => p.GetProperty("producerLastName").GetString()).ToList();
        Assert.Contains("Старый", byLastName);
        Assert.DoesNotContain("Новый", byLastName);
        Assert.DoesNotContain(first, (await _app.Get("Dictionaries/FetchAllProducerInfo?materialToExclude=" + first)).EnumerateArray().Select(p => p.GetProperty("producerInn").ToString()));
    }

    [Fact]
    public async Task CopyMakesAnIndependentSessionWithItsOwnListsAndFiles()
    {
        var session = await _app.SessionWithMaterials();
        var id = session.GetProperty("id").GetString();

        // Copy gives a new session with its own regions and campaigns. The ids in the copy point
        // into the copy's lists, not the source's.
        var copy = await _app.Post("UserSession/Copy?id=" + id);
        var copyId = copy.GetProperty("id").GetString();

        var regions = (await _app.Get("Dictionaries/FetchSubjectRFDictionary?sid=" + copyId)).EnumerateArray().Select(r => r.GetProperty("id").GetString()).ToList();
        Assert.Equal(2, regions.Count);
        Assert.Contains(copy.GetProperty("participantRegionId").GetString(), regions);
        Assert.Contains(copy.GetProperty("candidateCampaignId").GetString(), (await _app.Get("Dictionaries/FetchCampaignDictionary?sid=" + copyId)).EnumerateArray().Select(c => c.GetProperty("id").GetString()));

        var first = AppFixture.Material(await _app.Get("UserSession/GetUserSession?id=" + copyId), 1);
        Assert.Contains(first.GetProperty("producerRegionId").GetString(), regions);
        // At least one customer's region is in the copy's own list; the other customer was saved
        // with no region.
        Assert.Contains(first.GetProperty("customers").EnumerateArray().Select(c => c.GetProperty("regionId").GetString()), r => regions.Contains(r));
        var files = new[] { "images", "bigImages", "mediaImages", "paymentsImages", "agreementsImages" }.SelectMany(l => AppFixture.Paths(first, l)).ToList();
        Assert.Equal(6, files.Count);
        // Every file sits in the copy's own folder and exists on disk, so the copy has its own
        // files, apart from the source's.
        Assert.All(files, p => Assert.StartsWith(copyId + "/", p));
        Assert.All(files, p => Assert.True(File.Exists(Path.Combine(_app.RootDir, p))));
    }

    [Fact]
    public async Task DeletesRemoveRowsAndFilesAndAnUnknownIdAnswersFalse()
    {
        var session = await _app.SessionWithMaterials();
        var id = session.GetProperty("id").GetString();
        var first = AppFixture.Material(session, 1);
        var bill = first.GetProperty("paymentsImages")[0];

        // Deleting a file removes both its row and the file on disk. Deleting the same id again
        // answers false.
        Assert.True(await _app.Delete("UserSession/DeleteFile?id=" + bill.GetProperty("id").GetString()));
        Assert.False(File.Exists(Path.Combine(_app.RootDir, bill.GetProperty("path").GetString())));
        Assert.False(await _app.Delete("UserSession/DeleteFile?id=" + bill.GetProperty("id").GetString()));

        // Deleting a material also deletes its files; deleting it again answers false.
        Assert.True(await _app.Delete("UserSession/DeleteMaterial?id=" + first.GetProperty("id").GetString()));
        Assert.False(File.Exists(Path.Combine(_app.RootDir, AppFixture.Paths(first, "images")[0])));
        Assert.False(await _app.Delete("UserSession/DeleteMaterial?id=" + first.GetProperty("id").GetString()));
        Assert.Single((await _app.Get("UserSession/GetUserSession?id=" + id)).GetProperty("materials").EnumerateArray());

        // Deleting the session removes its whole folder under RootDir; a second delete answers
        // false.
        Assert.True(await _app.Delete("UserSession/DeleteUserSession?id=" + id));
        Assert.False(Directory.Exists(Path.Combine(_app.RootDir, id)));
        Assert.False(await _app.Delete("UserSession/DeleteUserSession?id=" + id));
    }

    [Fact]
    public async Task ShellExecuteFileOpensAStoredFileOnly()
    {
        var session = await _app.SessionWithMaterials();
        var photo = AppFixture.Material(session, 1).GetProperty("images")[0];

        // The id and path of a stored file answer true; a path with no stored file answers false.
        Assert.True((await _app.Post("UserSession/ShellExecuteFile", new { id = photo.GetProperty("id").GetString(), path = photo.GetProperty("path").GetString() })).GetBoolean());
        Assert.False((await _app.Post("UserSession/ShellExecuteFile", new { path = "missing.png" })).GetBoolean());
    }
}
