/*
 * Checks what the program serves with no session involved: the seeded lists from a newly migrated
 * database, the checks on file-name and root-path length, and that a restart on the same database
 * keeps what was stored.
 */
using Xunit;

namespace Desktop.Tests;

[Collection("app")]
public class ApplicationTests
{
    private readonly AppFixture _app;

    public ApplicationTests(AppFixture app) => _app = app;

    [Fact]
    public async Task SeededListsAreServedFromTheMigratedDatabase()
    {
        var shapes = await _app.Get("Dictionaries/FetchMaterialShapeDictionary");
        // The order asserted here is the order the endpoint returns; the names are not sorted.
        Assert.Equal(new[] { "Копия", "Фотография", "Макет", "Экземпляр" }, shapes.EnumerateArray().Select(s => s.GetProperty("name").GetString()));

        var types = (await _app.Get("Dictionaries/FetchMaterialTypeDictionary")).EnumerateArray().ToList();
        Assert.Equal(new[] { 1, 2, 3, 4 }, types.Select(t => t.GetProperty("code").GetInt32()));
        Assert.Equal(new[] { 15, 3, 2, 7 }, types.Select(t => t.GetProperty("materialSubtypes").GetArrayLength()));
        Assert.Equal(new[] { 1, 2, 3 }, types[0].GetProperty("producerTypes").EnumerateArray().Select(p => p.GetProperty("code").GetInt32()).Order());

        Assert.Equal(5, (await _app.Get("Dictionaries/FetchProducerTypeDictionary")).GetArrayLength());
        var subtypes = await _app.Get("Dictionaries/FetchMaterialSubtypeDictionary");
        // There are 24 subtypes in all, while the counts per type above add up to 27 (15+3+2+7).
        // So some subtypes belong to more than one type, and code 20 belongs to all four.
        Assert.Equal(24, subtypes.GetArrayLength());
        Assert.Equal(4, subtypes.EnumerateArray().Single(s => s.GetProperty("code").GetInt32() == 20).GetProperty("materialTypes").GetArrayLength());
        Assert.Equal(new[] { 0, 1, 2 }, (await _app.Get("Dictionaries/FetchCustomerTypeDictionary")).EnumerateArray().Select(c => c.GetProperty("code").GetInt32()).Order());
    }

    [Fact]
    public async Task PathChecksTellLongNamesFromShortOnes()
    {
        // A name of 300 characters plus an extension answers true, and a short name answers false.
        Assert.True((await _app.Get("Application/IsFileNameTooLong?fileName=" + new string('a', 300) + ".png")).GetBoolean());
        Assert.False((await _app.Get("Application/IsFileNameTooLong?fileName=photo.png")).GetBoolean());
        Assert.False((await _app.Get("Application/IsRootPathTooLong")).GetBoolean());
    }

    [Fact]
    public async Task ARestartKeepsWhatWasStored()
    {
        var id = (await _app.NewSession()).GetProperty("id").GetString();

        // After the restart, the stored session and the seeded shapes must both come back from the
        // database file that stayed on disk.
        _app.Restart();

        Assert.Equal(id, (await _app.Get("UserSession/GetUserSession?id=" + id)).GetProperty("id").GetString());
        Assert.Equal(4, (await _app.Get("Dictionaries/FetchMaterialShapeDictionary")).GetArrayLength());
    }
}
