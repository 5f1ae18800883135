/*
 * Exports sessions with ExportNotice and ExportNoticeApproved into new folders and checks what is
 * written there. That covers the folder name, the notice PDF, the conclusion files, and the zip
 * with its XML notice, its JSON data and its files. The tests then import such zips back with
 * ImportNotice, including copies edited in place to claim a newer major version or to hold a path
 * that leaves its folder. Every export goes through Export, which adds a third material and
 * excludes it, so none of the counts asserted below include that material.
 */
using System.IO.Compression;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Xunit;

namespace Desktop.Tests;

[Collection("app")]
public class TransferTests
{
    private readonly AppFixture _app;

    public TransferTests(AppFixture app) => _app = app;

    private static readonly DateTime ExportDate = new(2026, 12, 13, 10, 0, 0);

    /// <summary>
    /// Entry names are decoded with code page 866, and each export folder must hold exactly one
    /// zip. Because leaveOpen is false, the archive closes the file stream when it is disposed.
    /// </summary>
    private static ZipArchive OpenZip(string folder) =>
        new(File.OpenRead(Directory.GetFiles(folder, "*.zip").Single()), ZipArchiveMode.Read, false, Encoding.GetEncoding(866));

    /// <summary>
    /// Backslashes become slashes before the compare, so an entry is found whichever separator it
    /// was stored with.
    /// </summary>
    private static string Read(ZipArchive zip, string name) =>
        new StreamReader(zip.Entries.Single(e => e.FullName.Replace('\\', '/') == name).Open()).ReadToEnd();

    /// <summary>
    /// A session with a third, excluded material; exported to a folder of its own.
    /// </summary>
    private async Task<(JsonElement Session, string Folder)> Export(string action, object conclusions = null, int startNum = 0)
    {
        var session = await _app.SessionWithMaterials();
        var id = session.GetProperty("id").GetString();
        // SaveMaterial answers the new material's id, and that id goes into excludedMaterials
        // below. The later asserts expect two materials in the export, or one for the approved
        // export, so the exclusion is what keeps this material out.
        var excluded = (await _app.Post("UserSession/SaveMaterial", new { userSessionId = id, isValid = true, approved = true, orderNumber = 0, description = "Исключён" })).GetString();
        var target = Path.Combine(_app.WorkDir, "export", Guid.NewGuid().ToString());

        // notice.content is the base64 of the bytes written as the notice PDF.
        // materialsListStartNum gives the first listed material its number: 5 gives 5, and 0 still
        // leads to numbers that start at 1.
        Assert.True((await _app.Post("Transfer/" + action, new
        {
            userSessionId = id,
            exportPath = target,
            notice = new { content = Convert.ToBase64String(Encoding.ASCII.GetBytes("%PDF notice")) },
            conclusions,
            options = new { exportDate = ExportDate, excludedMaterials = new[] { excluded }, materialsListStartNum = startNum },
        })).GetBoolean());

        // The action must make exactly one folder inside exportPath. Assert.Single fails otherwise
        // and returns that folder's path.
        return (session, Assert.Single(Directory.GetDirectories(target)));
    }

    [Fact]
    public async Task ExportNoticeWritesTheFolderNoticeAndZip()
    {
        var (session, folder) = await Export("ExportNotice");
        var id = session.GetProperty("id").GetString();

        var campaign = (await _app.Get("Dictionaries/FetchCampaignDictionary?sid=" + id)).EnumerateArray()
            .Single(c => c.GetProperty("id").GetString() == session.GetProperty("candidateCampaignId").GetString());
        // The session's campaign may be either entry in the list file, so the expected short name
        // is the KORNM of entry 200 or of entry 201.
        var shortName = campaign.GetProperty("vrn").GetString() == "200" ? "Выборы" : "Глава";
        // The folder name is the export date as yyyyMMddTHHmmss, then the campaign short name,
        // then its date as dd-MM-yyyy in brackets, then the participant with the quote marks
        // dropped.
        Assert.Equal($"20261213T100000 {shortName} ({campaign.GetProperty("date").GetDateTime():dd-MM-yyyy}) Иванов И", Path.GetFileName(folder));
        Assert.Equal("%PDF notice", File.ReadAllText(Path.Combine(folder, "Уведомление_20261213T100000.pdf")));
        Assert.True(File.Exists(Path.Combine(folder, "Агитматериалы_20261213T100000.zip")));

        using var zip = OpenZip(folder);
        var names = zip.Entries.Select(e => e.FullName.Replace('\\', '/')).ToList();
        // Names are compared in ordinal order. Files from the Files list sit at the zip root, big,
        // payment and agreement files keep their folder names, and the data goes under Data.
        Assert.Equal(new[]
        {
            "AgreementFiles/consent.pdf", "BigFiles/film.mp4", "BigFiles/scan.tif", "Data/campaigns.json", "Data/commissions.json",
            "Data/session.json", "Data/subjectsRF.json", "PaymentFiles/bill.pdf", "___notice.xml", "clip.mp4", "photo.png", "poster.png",
        }, names.Order(StringComparer.Ordinal));

        var notice = XElement.Parse(Read(zip, "___notice.xml"));
        // ExportNotice leaves the checked attribute off; the approved export sets it to true.
        Assert.Null(notice.Attribute("checked"));
        Assert.Equal(campaign.GetProperty("name").GetString(), notice.Attribute("campaign_name")?.Value);
        var materials = notice.Element("materials_list").Elements("material").ToList();
        Assert.Equal(new[] { "1", "2" }, materials.Select(m => m.Element("material_number").Value));
        Assert.Equal(new[] { "Листовка", "Плакат" }, materials.Select(m => m.Element("description").Value));
        // Customers are listed by orderNumber, not in the order they were sent.
        Assert.Equal(new[] { "Сидоров", "ООО Ромашка" }, materials[0].Element("customers_list").Elements("customer").Select(c => c.Element("name").Value));

        var stored = JsonDocument.Parse(Read(zip, "Data/session.json")).RootElement;
        Assert.Equal(id, stored.GetProperty("Id").GetString());
        Assert.Equal("1.0.0", stored.GetProperty("SpoVersion").GetString());
        Assert.Equal(2, stored.GetProperty("Materials").GetArrayLength());
        // Materials are written without a back-reference to their session.
        Assert.False(stored.GetProperty("Materials")[0].TryGetProperty("UserSession", out _));
        // Both campaigns from the list file are written, not only the session's own campaign.
        Assert.Equal(2, JsonDocument.Parse(Read(zip, "Data/campaigns.json")).RootElement.GetArrayLength());

        var archived = (await _app.Get("UserSession/FetchUserSessions")).EnumerateArray().Single(s => s.GetProperty("id").GetString() == id);
        // The export archives the session, with the export date as its archiveDate.
        Assert.Equal(ExportDate, archived.GetProperty("archiveDate").GetDateTime());
    }

    [Fact]
    public async Task ExportNoticeAnswersTrueWithoutANoticeFile()
    {
        var id = (await _app.SessionWithMaterials()).GetProperty("id").GetString();
        var target = Path.Combine(_app.WorkDir, "export", Guid.NewGuid().ToString());

        // An empty notice object writes no PDF, yet the call still answers true and makes the
        // folder.
        Assert.True((await _app.Post("Transfer/ExportNotice", new { userSessionId = id, exportPath = target, notice = new { } })).GetBoolean());
        Assert.Empty(Directory.GetFiles(Assert.Single(Directory.GetDirectories(target)), "*.pdf"));
    }

    [Fact]
    public async Task ExportNoticeApprovedTakesApprovedMaterialsAndWritesConclusions()
    {
        // Conclusion files are named from uipName, with the slash turned into an underscore,
        // followed by numerationValue. Here УИП/1 and 5 give УИП_1_5 with .pdf and .doc.
        var conclusions = new[]
        {
            new { uipName = "УИП/1", numerationValue = "5", pdfContent = Convert.ToBase64String(Encoding.ASCII.GetBytes("%PDF c")), wordContent = Convert.ToBase64String(Encoding.ASCII.GetBytes("DOC c")) },
        };
        var (_, folder) = await Export("ExportNoticeApproved", conclusions, 5);

        Assert.Equal("%PDF c", File.ReadAllText(Path.Combine(folder, "УИП_1_5.pdf")));
        Assert.Equal("DOC c", File.ReadAllText(Path.Combine(folder, "УИП_1_5.doc")));

        using var zip = OpenZip(folder);
        // The unapproved second material and its poster are left out. The approved material gets
        // number 5 from materialsListStartNum.
        Assert.DoesNotContain(zip.Entries, e => e.Name == "poster.png");
        var notice = XElement.Parse(Read(zip, "___notice.xml"));
        Assert.Equal("true", notice.Attribute("checked")?.Value);
        var material = Assert.Single(notice.Element("materials_list").Elements("material"));
        Assert.Equal("5", material.Element("material_number").Value);
        Assert.Equal("Листовка", material.Element("description").Value);
        Assert.Equal(1, JsonDocument.Parse(Read(zip, "Data/session.json")).RootElement.GetProperty("Materials").GetArrayLength());
    }

    [Fact]
    public async Task ImportNoticeGivesBackTheExportedSession()
    {
        var (session, folder) = await Export("ExportNotice");
        var id = session.GetProperty("id").GetString();
        // The zip is copied out of the export folder into input, so the import reads it from a
        // place apart from the sessions' folder.
        var zip = Path.Combine(_app.WorkDir, "input", Guid.NewGuid() + ".zip");
        Directory.CreateDirectory(Path.GetDirectoryName(zip));
        File.Copy(Directory.GetFiles(folder, "*.zip").Single(), zip);

        var imported = await _app.Post("Transfer/ImportNotice?path=" + Uri.EscapeDataString(zip));

        Assert.Equal(id, imported.GetProperty("id").GetString());
        Assert.Equal(session.GetProperty("candidateCampaignId").GetString(), imported.GetProperty("candidateCampaignId").GetString());
        // Afterwards exactly one session is listed, the imported one, which keeps the exported id.
        Assert.Equal(id, Assert.Single((await _app.Get("UserSession/FetchUserSessions")).EnumerateArray()).GetProperty("id").GetString());

        var back = await _app.Get("UserSession/GetUserSession?id=" + id);
        var first = AppFixture.Material(back, 1);
        Assert.Equal(new[] { "Сидоров", "ООО Ромашка" }, first.GetProperty("customers").EnumerateArray().Select(c => c.GetProperty("name").GetString()));
        Assert.Equal("Плакат", AppFixture.Material(back, 2).GetProperty("description").GetString());
        var files = new[] { "images", "bigImages", "mediaImages", "paymentsImages", "agreementsImages" }.SelectMany(l => AppFixture.Paths(first, l)).ToList();
        Assert.Equal(6, files.Count);
        // All six files come back and are on disk under RootDir, and payment files go back into
        // the session's PaymentFiles folder.
        Assert.All(files, p => Assert.True(File.Exists(Path.Combine(_app.RootDir, p))));
        Assert.Contains(Path.Combine(_app.RootDir, id, "PaymentFiles", "bill.pdf"), files);
        // The session's lists also come back from the Data JSON: three commissions and two
        // regions.
        Assert.Equal(3, (await _app.Get("Dictionaries/FetchCommissionDictionary?sid=" + id)).GetArrayLength());
        Assert.Equal(2, (await _app.Get("Dictionaries/FetchSubjectRFDictionary?sid=" + id)).GetArrayLength());
    }

    [Fact]
    public async Task ImportNoticeRefusesANewerMajorAndSkipsEntriesOutsideTheirFolder()
    {
        var (_, folder) = await Export("ExportNotice");
        var source = Directory.GetFiles(folder, "*.zip").Single();

        // A copy whose session says 2.0 and whose photo points outside its folder.
        string Rewrite(string version, string photoPath)
        {
            var path = Path.Combine(_app.WorkDir, "input", Guid.NewGuid() + ".zip");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(source, path);
            // The zip is opened for update with the same 866 name encoding the export used. The
            // session entry is deleted and created again, because the edited JSON replaces it
            // whole.
            using var zip = new ZipArchive(File.Open(path, FileMode.Open), ZipArchiveMode.Update, false, Encoding.GetEncoding(866));
            var entry = zip.Entries.Single(e => e.FullName.Replace('\\', '/') == "Data/session.json");
            string json;
            using (var reader = new StreamReader(entry.Open())) { json = reader.ReadToEnd(); }
            // This is a plain text replacement, so it only matches if the export writes the JSON
            // with no spaces around the colons.
            json = json.Replace("\"SpoVersion\":\"1.0.0\"", "\"SpoVersion\":\"" + version + "\"").Replace("\"Path\":\"photo.png\"", "\"Path\":\"" + photoPath + "\"");
            entry.Delete();
            using (var writer = new StreamWriter(zip.CreateEntry("Data/session.json").Open())) { writer.Write(json); }
            // An empty entry with the new photo path is added, so the zip holds an entry of that
            // name.
            zip.CreateEntry(photoPath);
            return path;
        }

        var newer = Rewrite("2.0", "photo.png");
        // Version 2.0 has a newer major than 1.0.0. The import ends in a 500 or throws, and if the
        // exception reaches the test it must be InvalidVersionException.
        var error = await _app.Fails(() => _app.Client.PostAsync("api/Transfer/ImportNotice?path=" + Uri.EscapeDataString(newer), null));
        if (error != null) { Assert.True(error is Desktop.Utilities.InvalidVersionException, error.ToString()); }

        // Version 1.9 shares the major version and is accepted. The photo path that climbs two
        // folders up must not be written at RootDir, while other entries such as clip.mp4 are
        // still extracted into the session's Files folder.
        var imported = await _app.Post("Transfer/ImportNotice?path=" + Uri.EscapeDataString(Rewrite("1.9", "../../escape.png")));
        Assert.False(File.Exists(Path.Combine(_app.RootDir, "escape.png")));
        Assert.True(File.Exists(Path.Combine(_app.RootDir, imported.GetProperty("id").GetString(), "Files", "clip.mp4")));
    }
}
