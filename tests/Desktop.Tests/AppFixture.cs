/*
 * Starts the program in process through WebApplicationFactory inside a new temporary working
 * directory, and gives the test classes small helpers over its api routes. Order matters: the
 * code-page provider is registered and the current directory is changed before Start builds the
 * factory. Restart disposes the client and the factory before building new ones in the same
 * directory. Other helpers write input files under WorkDir/input, build a session from the fixed
 * lists in Objects, and build a session that holds two materials. Material and Paths pick values
 * out of the JSON that the program sends back.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace Desktop.Tests;

/// <summary>
/// The program's own Program, started in process in a fresh working directory, so that its
/// Data.db and UserSessions folder are the tests' own. All test classes share it, one at a time.
/// </summary>
public sealed class AppFixture : IDisposable
{
    public AppFixture()
    {
        // This runs before anything uses code page 1251 or 866, because .NET Core can't return
        // either encoding without this provider. MakeDictionaryFile and the zip readers in
        // TransferTests need it.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        WorkDir = Directory.CreateTempSubdirectory("desktop-tests").FullName;
        // The current directory belongs to the whole process, so this change must come before
        // Start for the program to start inside WorkDir.
        Directory.SetCurrentDirectory(WorkDir);
        Start();
    }

    public string WorkDir { get; }

    /// <summary>
    /// Start replaces this property. After Restart, anything that still holds the old Factory or
    /// Client holds a disposed object.
    /// </summary>
    public WebApplicationFactory<Program> Factory { get; private set; }

    public HttpClient Client { get; private set; }

    /// <summary>
    /// Stored file paths in session JSON are relative to this folder, so the tests join them with
    /// RootDir to reach the files on disk.
    /// </summary>
    public string RootDir => Path.Combine(WorkDir, "UserSessions");

    /// <summary>
    /// Stops the program and starts it again on the same database.
    /// </summary>
    public void Restart()
    {
        // The client is disposed before the factory that made it. Start then runs the program
        // again in the same current directory, so it reads the same database.
        Client.Dispose();
        Factory.Dispose();
        Start();
    }

    private void Start()
    {
        Factory = new WebApplicationFactory<Program>();
        Client = Factory.CreateClient();
    }

    public void Dispose()
    {
        Client.Dispose();
        Factory.Dispose();
    }

    /// <summary>
    /// Adds the api/ prefix and throws on any status that is not a success, so a test that calls
    /// Get on a failing route fails at that call. The body is read as a JsonElement of whatever
    /// shape it has: object, array, string or bool.
    /// </summary>
    public async Task<JsonElement> Get(string url)
    {
        var response = await Client.GetAsync("api/" + url);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>
    /// A null body sends the POST with no content. The routes that take all their input from the
    /// query string (ImportDictionaries, ImportNotice, Copy, Create) use this.
    /// </summary>
    public async Task<JsonElement> Post(string url, object body = null)
    {
        var response = await Client.PostAsync("api/" + url, body == null ? null : JsonContent.Create(body));
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>
    /// A successful delete answers a bool. The delete tests expect false for an id that is no
    /// longer stored.
    /// </summary>
    public async Task<bool> Delete(string url)
    {
        var response = await Client.DeleteAsync("api/" + url);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<bool>();
    }

    /// <summary>
    /// The call ends in the error a controller throws: status 500, or the exception itself where
    /// the test host hands it on.
    /// </summary>
    public async Task<Exception> Fails(Func<Task<HttpResponseMessage>> call)
    {
        // Two outcomes count as failure. A response with status 500 returns null, and an exception
        // thrown out of the host is returned so the caller can inspect it. Any other status fails
        // the Assert.Equal. The filter lets that XunitException pass through instead of returning
        // it as if the controller had thrown it.
        try
        {
            var response = await call();
            Assert.Equal(500, (int)response.StatusCode);
            return null;
        }
        catch (Exception e) when (e is not Xunit.Sdk.XunitException)
        {
            return e;
        }
    }

    /// <summary>
    /// A file of the given size in a folder of the tests' own, outside the sessions' folder.
    /// </summary>
    public string MakeFile(string name, int size = 16)
    {
        // Each call gets a new GUID folder, so a test can make two files of the same name, such as
        // two photo.png files, and neither overwrites the other.
        var dir = Path.Combine(WorkDir, "input", Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, name);
        // The content is the bytes 0, 1, 2 and so on, cast to byte, so the values wrap after 255.
        // A size of 4*1024*1024+1 gives a file one byte larger than 4 MiB.
        File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
        return path;
    }

    /// <summary>
    /// Writes a Windows-1251 reference-list file with the given entries of "objects".
    /// </summary>
    public string MakeDictionaryFile(string objects)
    {
        var path = Path.Combine(WorkDir, "input", Guid.NewGuid() + ".xml");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // The declaration names windows-1251 and the text is written in that same encoding, so the
        // declared encoding matches the bytes of the Cyrillic content.
        File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"windows-1251\"?><root>" + objects + "</root>", Encoding.GetEncoding(1251));
        return path;
    }

    /// <summary>
    /// The string holds three VI_KOMISSIA entries, two VI_VIBORYREFER entries and two
    /// VI_ATE_HISTORY entries, which gives the counts the tests expect: 3 commissions, 2 campaigns
    /// and 2 regions with codes 77 and 78. The three commissions differ on purpose: the first has
    /// NAMIKVIN, the second has KOLMAN, NUMOKR and NAMOKR instead, and the third has OKR_ fields.
    /// This makes each one take a different way to its names.
    /// </summary>
    public const string Objects = "<objects>"
        + "<VI_KOMISSIA><NAMIK>Избирательная комиссия города</NAMIK><NAMIKVIN>избирательную комиссию города</NAMIKVIN><VRN>100</VRN><VIDTVD>1</VIDTVD></VI_KOMISSIA>"
        + "<VI_KOMISSIA><NAMIK>x</NAMIK><VRN>101</VRN><VIDTVD>3</VIDTVD><KOLMAN>3</KOLMAN><NUMOKR>5</NUMOKR><NAMOKR>Северный</NAMOKR></VI_KOMISSIA>"
        + "<VI_KOMISSIA><NAMIK>y</NAMIK><VRN>102</VRN><OKR_NAMIK>ОИК 2</OKR_NAMIK><OKR_NAMIKVN>ОИК 2 вин</OKR_NAMIKVN></VI_KOMISSIA>"
        + "<VI_VIBORYREFER><NAMVIBOR>Выборы депутатов</NAMVIBOR><KORNM>Выборы</KORNM><VRN>200</VRN><DATGOL>2026-09-13</DATGOL></VI_VIBORYREFER>"
        + "<VI_VIBORYREFER><NAMVIBOR>Выборы главы</NAMVIBOR><KORNM>Глава</KORNM><VRN>201</VRN><DATGOL>2026-09-20</DATGOL></VI_VIBORYREFER>"
        + "<VI_ATE_HISTORY><NAMATE>Москва</NAMATE><SUBJCOD>77</SUBJCOD></VI_ATE_HISTORY>"
        + "<VI_ATE_HISTORY><NAMATE>Санкт-Петербург</NAMATE><SUBJCOD>78</SUBJCOD></VI_ATE_HISTORY>"
        + "</objects>";

    /// <summary>
    /// A new session made by ImportDictionaries from the lists above.
    /// </summary>
    public async Task<JsonElement> NewSession()
    {
        // Each call writes a new list file and makes a separate session. The answer is the stored
        // session, and the tests read its id and candidateCampaignId.
        return await Post("Transfer/ImportDictionaries?path=" + Uri.EscapeDataString(MakeDictionaryFile(Objects)));
    }

    /// <summary>
    /// These are fixed ids of rows in the seeded lists. They are sent as a material's shape, type,
    /// subtype and producer type, and as customer types, so they must match the ids that the
    /// program seeds.
    /// </summary>
    public const string ShapeCopy = "16d2fa11-7eec-49dd-aad9-d129cc6b0a83";
    public const string TypePrinted = "f3ec8386-8908-4188-bbbc-ae108208ddc2";
    public const string SubtypeFlyer = "af69b926-8841-4887-becc-18263638fc01";
    public const string ProducerPoly = "206c869a-e159-4b6b-98df-06eec97b523d";
    public const string CustomerLegal = "fb001846-2da2-430d-91c9-d8819ecce645";
    public const string CustomerPerson = "806fa348-d5ae-4f9b-866f-50809a471091";

    /// <summary>
    /// Saves the session with two valid materials: the first approved, with two customers and a
    /// file of every kind, the second with one small file. Returns the stored session.
    /// </summary>
    public async Task<JsonElement> SessionWithMaterials()
    {
        var session = await NewSession();
        var id = session.GetProperty("id").GetString();
        // Regions belong to a session, so the region id must come from this session's own list.
        // Its first entry is used for the participant, the producer and one customer.
        var regions = await Get("Dictionaries/FetchSubjectRFDictionary?sid=" + id);
        var region = regions[0].GetProperty("id").GetString();

        // SaveUserSession answers true on success. The first material's customers are sent with
        // their orderNumbers in reverse (2, then 1), and its price is a string with a decimal
        // comma. The tests later read back the customers ordered by orderNumber and the price as
        // 12.5.
        Assert.True((await Post("UserSession/SaveUserSession", new
        {
            id,
            candidateCampaignId = session.GetProperty("candidateCampaignId").GetString(),
            participant = "Иванов \"И\"",
            participantAddress = "Москва",
            participantRegionId = region,
            position = "кандидат",
            materials = new object[]
            {
                new
                {
                    // Of the six files in the first material, film.mp4 is one byte over 4 MiB. The
                    // tests expect it under BigFiles next to scan.tif, while the 16-byte clip.mp4
                    // goes under Files.
                    userSessionId = id, isValid = true, approved = true, orderNumber = 1, description = "Листовка",
                    materialShapeId = ShapeCopy, materialTypeId = TypePrinted, materialSubtypeId = SubtypeFlyer,
                    producerTypeId = ProducerPoly, producerName = "Пётр", producerLastName = "Петров", producerRegionId = region,
                    price = "12,50",
                    customers = new object[]
                    {
                        new { name = "ООО Ромашка", orderNumber = 2, typeId = CustomerLegal, regionId = region },
                        new { name = "Сидоров", orderNumber = 1, typeId = CustomerPerson },
                    },
                    images = new[] { new { path = MakeFile("photo.png"), orderNumber = 1 } },
                    bigImages = new[] { new { path = MakeFile("scan.tif"), orderNumber = 1 } },
                    mediaImages = new[] { new { path = MakeFile("clip.mp4"), orderNumber = 1 }, new { path = MakeFile("film.mp4", 4 * 1024 * 1024 + 1), orderNumber = 2 } },
                    paymentsImages = new[] { new { path = MakeFile("bill.pdf"), orderNumber = 1 } },
                    agreementsImages = new[] { new { path = MakeFile("consent.pdf"), orderNumber = 1 } },
                },
                new
                {
                    userSessionId = id, isValid = true, approved = false, orderNumber = 2, description = "Плакат",
                    images = new[] { new { path = MakeFile("poster.png"), orderNumber = 1 } },
                },
            }
        })).GetBoolean());

        // The session is read back because the save only answers a bool. Reading it gives callers
        // the ids the program gave to the materials, customers and files.
        return await Get("UserSession/GetUserSession?id=" + id);
    }

    public static JsonElement Material(JsonElement session, int orderNumber)
    {
        // Single throws unless exactly one material has this orderNumber.
        return session.GetProperty("materials").EnumerateArray().Single(m => m.GetProperty("orderNumber").GetInt32() == orderNumber);
    }

    public static string[] Paths(JsonElement material, string list)
    {
        // Returns the relative stored paths of one file list, such as images or mediaImages, in
        // the order the JSON gives them.
        return material.GetProperty(list).EnumerateArray().Select(f => f.GetProperty("path").GetString()).ToArray();
    }
}

/// <summary>
/// The fixture changes the process-wide current directory and Restart swaps the client, so all
/// classes that name this collection share one instance and never run in parallel.
/// </summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture>
{
}
