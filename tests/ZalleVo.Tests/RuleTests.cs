/*
 * Unit tests for the chat client's rules. They pin down which peers appear on stage, how long
 * speech balloons stay up, and how a character image and its animation are chosen. They also check
 * that stored login and display settings are clamped or dropped, and that a client update is
 * accepted, extracted and installed only when it passes its checks. Each test builds its inputs
 * from small helpers and compares exact expected values.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using Xunit;
using ZalleVo;

namespace ZalleVo.Tests;

public class PeerAndBubbleTests
{
    /// <summary>
    /// Fixed clock passed to every rule, so all "seconds ago" values are measured from one instant.
    /// </summary>
    static readonly DateTimeOffset Now = new(2026, 12, 13, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Member whose last activity lies secondsAgo before Now. The name equals the id so results can
    /// be compared by id.
    /// </summary>
    static Member Peer(string id, double secondsAgo, bool typing = false, string character = "") =>
        new() { Id = id, Name = id, LastActivity = Now.AddSeconds(-secondsAgo), Typing = typing, CharacterId = character };

    /// <summary>
    /// Message whose id is the user joined with secondsAgo, e.g. "a10", so later assertions can
    /// name messages by that id.
    /// </summary>
    static Message Said(string user, double secondsAgo, string character = "") =>
        new() { Id = user + secondsAgo, UserId = user, At = Now.AddSeconds(-secondsAgo), CharacterId = character };

    [Fact]
    public void PeersAreTheFiveLatestActiveOthersOldestFirst()
    {
        // Excluding "me" and the repeated "a", the others are f(5), a(10), d(20), c(30), e(40) and
        // b(50). The five latest drop b, and oldest-first gives e, c, d, a, f, with a listed once.
        var busy = new Room { Members = [Peer("me", 0), Peer("a", 10), Peer("b", 50), Peer("c", 30), Peer("d", 20), Peer("e", 40), Peer("f", 5), Peer("a", 10)] };
        Assert.Equal(["e", "c", "d", "a", "f"], PeerActivity.Select(busy, "me", Now).Select(p => p.Member.Id));

        // Typing, or a message in the last five minutes, keeps an otherwise idle member on stage.
        var quiet = new Room { Members = [Peer("a", 10), Peer("idle", 600), Peer("typing", 600, typing: true), Peer("talked", 600)], Messages = [Said("talked", 200), Said("idle", 400)] };
        // The message from "idle" is 400 seconds old, past the five-minute window, so only its
        // 600-second activity counts and it is left out.
        Assert.Equal(["typing", "talked", "a"], PeerActivity.Select(quiet, "me", Now).Select(p => p.Member.Id));
    }

    [Fact]
    public void OnlyMessagesOfTheCurrentCharacterCount()
    {
        // The old-character message at 100 s is newer than the current-character one at 200 s, so
        // it would win if character were ignored.
        var room = new Room { Members = [Peer("a", 600, character: "new")], Messages = [Said("a", 100, "old"), Said("a", 200, "new")] };

        var peer = Assert.Single(PeerActivity.Select(room, "me", Now));

        // Last and At come from the message of the current character, not from the 600-second
        // member activity.
        Assert.Equal("new", peer.Last!.CharacterId);
        Assert.Equal(Now.AddSeconds(-200), peer.At);
        // With only an old-character message, the member is just 600 s idle and drops out.
        Assert.Empty(PeerActivity.Select(new Room { Members = [Peer("a", 600, character: "new")], Messages = [Said("a", 100, "old")] }, "me", Now));
    }

    [Fact]
    public void BalloonsShowForFortySecondsAndSpeakingForSix()
    {
        // The boundaries are exclusive: 39 s is still shown but 40 s is not, and likewise 5 s
        // speaks but 6 s does not.
        Assert.True(BubbleMessages.Active(Said("a", 39), Now));
        Assert.False(BubbleMessages.Active(Said("a", 40), Now));
        Assert.True(BubbleMessages.Speaking(Said("a", 5), Now));
        Assert.False(BubbleMessages.Speaking(Said("a", 6), Now));
        Assert.False(BubbleMessages.Active(null, Now));

        var room = new Room
        {
            Members = [Peer("me", 0, character: "mine"), Peer("a", 0), Peer("b", 0)],
            Messages = [Said("a", 10), Said("b", 100), Said("me", 20, "mine"), Said("me", 5, "other")],
        };
        // "b100" is past the 40-second limit, and "me5" was written under another character than
        // the one "me" now has, so only "a10" and "me20" remain. Order() makes the check
        // independent of result order.
        Assert.Equal(["a10", "me20"], BubbleMessages.Visible(room, "me", Now).Order());
        // A null room gives an empty sequence rather than an exception.
        Assert.Empty(BubbleMessages.Visible(null, "me", Now));
    }
}

public class CharacterTests
{
    [Fact]
    public void TheSlotFollowsLocalEmotionThenTypingThenSpeech()
    {
        // Precedence: a local emotion beats typing, typing beats the message emotion, an unknown
        // emotion falls back to "neutral", and without speech the slot is "base".
        Assert.Equal("sad", DefaultCharacter.Slot(new Member { LocalEmotion = "sad", Typing = true }, "happy", true));
        Assert.Equal("typing", DefaultCharacter.Slot(new Member { Typing = true }, "happy", true));
        Assert.Equal("happy", DefaultCharacter.Slot(new Member(), "happy", true));
        Assert.Equal("neutral", DefaultCharacter.Slot(new Member(), "unknown", true));
        Assert.Equal("base", DefaultCharacter.Slot(new Member(), "happy", false));
    }

    [Fact]
    public void UploadedImagesWinAndTypingIsTheLastUpload()
    {
        // An uploaded image matching the slot wins. Otherwise another upload is used, and "typing"
        // is chosen only when it is the only upload.
        Assert.Equal("user:happy", DefaultCharacter.ResolveKind(["happy", "sad"], "happy"));
        Assert.Equal("user:sad", DefaultCharacter.ResolveKind(["sad"], "happy"));
        Assert.Equal("user:base", DefaultCharacter.ResolveKind(["typing", "base"], "angry"));
        Assert.Equal("user:typing", DefaultCharacter.ResolveKind(["typing"], "angry"));
        // With no uploads the pack image is used, and "neutral" or an unknown slot both map to the
        // pack's base.
        Assert.Equal("pack:base", DefaultCharacter.ResolveKind([], "neutral"));
        Assert.Equal("pack:angry", DefaultCharacter.ResolveKind([], "angry"));
        Assert.Equal("pack:base", DefaultCharacter.ResolveKind([], "whatever"));
    }

    [Fact]
    public void AnimationRunsWhileSpeakingTypingOrOnAnUploadedBase()
    {
        var plain = new Member();
        Assert.False(DefaultCharacter.Animate(plain, "happy", false));
        Assert.True(DefaultCharacter.Animate(plain, "happy", true));
        Assert.True(DefaultCharacter.Animate(new Member { Typing = true }, "happy", false));
        Assert.True(DefaultCharacter.Animate(new Member { Avatar = "x" }, "happy", false));
        // Having only a typing variant uploaded stops animation even while speaking, unlike the
        // uploaded plain avatar just above.
        Assert.False(DefaultCharacter.Animate(new Member { AvatarVariants = { ["typing"] = "t" } }, "happy", true));
    }

    [Fact]
    public void ExposureIsLimitedAndSizesNeverGoNegative()
    {
        // 2000 is capped to 1000 and NaN becomes 0, while the negative values are kept.
        var exposure = new CharacterExposure(2000, double.NaN, -80, -80).Clamped();
        Assert.Equal(new CharacterExposure(1000, 0, -80, -80), exposure);
        // With these exposures a width of 100 would fall below zero and is held at 0. The expected
        // height of 1100 equals 100 plus the clamped 1000.
        Assert.Equal(0, exposure.Width(100));
        Assert.Equal(1100, exposure.Height(100));
    }
}

public class SettingsTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own temp directory, removed in
    /// Dispose.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("zallevo-tests").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    [Fact]
    public void LoginSettingsAreKeptOnlyWithConsent()
    {
        var file = Path.Combine(dir, "sub", "login.json");

        // The target file sits in a subdirectory that does not exist yet. The email carries
        // surrounding spaces that the load must not return.
        LoginSettings.Save("  me@example.org ", "http://127.0.0.1:5080", true, file);
        var loaded = LoginSettings.Load(file);
        Assert.Equal("me@example.org", loaded.Email);
        Assert.Equal("http://127.0.0.1:5080", loaded.Server);
        // Only the email and server are written, never a password.
        Assert.DoesNotContain("password", File.ReadAllText(file), StringComparison.OrdinalIgnoreCase);

        // Saving without consent removes the existing file instead of updating it.
        LoginSettings.Save("me@example.org", "http://127.0.0.1:5080", false, file);
        Assert.False(File.Exists(file));

        File.WriteAllText(file + ".bad", "{ not json");
        // Malformed JSON loads as empty settings rather than throwing.
        Assert.Equal("", LoginSettings.Load(file + ".bad").Email);
    }

    [Fact]
    public void StoredCharacterSizesAreClampedOnRead()
    {
        // Every stored value is out of range: too large, too small, or beyond the limit in either
        // direction.
        var settings = new DisplaySettings { CharacterSizes = { ["k"] = new CharacterDisplay(10000, 1, 900, new CharacterExposure(5000), -900) } };

        var size = settings.Character("k");

        // Values are clamped when read: 10000→3480, 1→150, 900→300, exposure 5000→1000, -900→-300.
        Assert.Equal(new CharacterDisplay(3480, 150, 300, new CharacterExposure(1000), -300), size);
        // An unknown key falls back to the display's own self and clip heights.
        Assert.Equal(new CharacterDisplay(settings.SelfHeight, settings.ClipHeight), settings.Character("unknown"));
    }
}

public class ClientUpdateTests : IDisposable
{
    readonly string dir = Directory.CreateTempSubdirectory("zallevo-update").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// Release whose default URL has the expected host and file-name pattern, so a test can vary
    /// one field at a time.
    /// </summary>
    static ClientRelease Release(string sha, long size, string url = "https://app.example/ZalleVo-Test-20261003.zip", string version = "9.0.0") =>
        new(version, url, sha, size, "");

    /// <summary>
    /// Each entry holds "new " plus its name. The GUID file name lets one test build several
    /// archives in the same directory.
    /// </summary>
    string Zip(params string[] names)
    {
        var path = Path.Combine(dir, Guid.NewGuid() + ".zip");
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            foreach (var name in names)
                using (var writer = new StreamWriter(zip.CreateEntry(name).Open())) writer.Write("new " + name);
        return path;
    }

    /// <summary>
    /// Uppercase hex SHA-256 of the whole file, the form passed as the release hash.
    /// </summary>
    static string Sha(string path) => Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path)));

    [Fact]
    public void OnlyANewerOfficialReleaseIsAccepted()
    {
        var sha = new string('a', 64);
        ClientUpdate.ValidateRelease(Release(sha, 10));
        // IsNewer rejects the running version itself and any unparsable string.
        Assert.True(ClientUpdate.IsNewer("0.9.0"));
        Assert.False(ClientUpdate.IsNewer(ClientUpdate.CurrentVersion));
        Assert.False(ClientUpdate.IsNewer("not a version"));
        // Each release breaks one rule: another host, plain http, a non-default port, user info, a
        // different file name, a non-hex hash, zero size, a 51 MiB size, or a non-numeric version.
        foreach (var bad in new[]
        {
            Release(sha, 10, "https://evil.example/ZalleVo-Test-20261003.zip"), Release(sha, 10, "http://app.example/ZalleVo-Test-20261003.zip"),
            Release(sha, 10, "https://app.example:8443/ZalleVo-Test-20261003.zip"), Release(sha, 10, "https://user@app.example/ZalleVo-Test-20261003.zip"),
            Release(sha, 10, "https://app.example/other.zip"), Release("zz" + sha[2..], 10), Release(sha, 0), Release(sha, 51L * 1024 * 1024),
            Release(sha, 10, version: "new"),
        })
            Assert.Throws<InvalidDataException>(() => ClientUpdate.ValidateRelease(bad));
    }

    [Fact]
    public void ExtractionTakesTheProgramFilesOfAVerifiedZipOnly()
    {
        // The extra text entry is allowed in the archive but must not be extracted.
        var good = Zip([.. ClientUpdate.ProgramFiles, "시작 안내.txt"]);
        var stage = Path.Combine(dir, "stage");

        ClientUpdate.ExtractVerified(good, stage, Release(Sha(good), new FileInfo(good).Length));

        Assert.Equal(ClientUpdate.ProgramFiles.Order(), Directory.GetFiles(stage).Select(Path.GetFileName).Order());
        // The same archive with a wrong hash is refused.
        Assert.Throws<InvalidDataException>(() => ClientUpdate.ExtractVerified(good, stage, Release(new string('0', 64), new FileInfo(good).Length)));
        // An unexpected DLL, a missing first program file, and an entry that climbs out of the
        // stage directory are each refused.
        foreach (var bad in new[] { Zip([.. ClientUpdate.ProgramFiles, "evil.dll"]), Zip(ClientUpdate.ProgramFiles[1..]), Zip([.. ClientUpdate.ProgramFiles, "../Desktop.exe"]) })
            Assert.Throws<InvalidDataException>(() => ClientUpdate.ExtractVerified(bad, Path.Combine(dir, "bad"), Release(Sha(bad), new FileInfo(bad).Length)));
        // A refused archive leaves no target directory behind.
        Assert.False(Directory.Exists(Path.Combine(dir, "bad")));
    }

    [Fact]
    public void InstallReplacesTheFilesAndRollsBackWhenVerifyFails()
    {
        // Install, stage, backup and ready paths all live under the test's temp directory.
        var plan = new UpdatePlan(Path.Combine(dir, "app"), Path.Combine(dir, "stage"), Path.Combine(dir, "backup"), 0, Path.Combine(dir, "ready"));
        Directory.CreateDirectory(plan.InstallDirectory);
        Directory.CreateDirectory(plan.StageDirectory);
        foreach (var file in ClientUpdate.ProgramFiles)
        {
            File.WriteAllText(Path.Combine(plan.InstallDirectory, file), "old");
            File.WriteAllText(Path.Combine(plan.StageDirectory, file), "new");
        }

        // A verify step that throws must restore the old files and let the exception through.
        Assert.Throws<IOException>(() => ClientUpdate.InstallFiles(plan, () => throw new IOException("does not start")));
        Assert.All(ClientUpdate.ProgramFiles, f => Assert.Equal("old", File.ReadAllText(Path.Combine(plan.InstallDirectory, f))));

        // Without a failing verify step, the staged files replace the installed ones.
        ClientUpdate.InstallFiles(plan);
        Assert.All(ClientUpdate.ProgramFiles, f => Assert.Equal("new", File.ReadAllText(Path.Combine(plan.InstallDirectory, f))));

        // A stage missing a program file makes the install fail with IOException.
        File.Delete(Path.Combine(plan.StageDirectory, ClientUpdate.ProgramFiles[0]));
        Assert.Throws<IOException>(() => ClientUpdate.InstallFiles(plan));
    }
}
