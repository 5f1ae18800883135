/*
 * Data for one user as received in snapshots. LoadAvatarAssets fills Avatar and AvatarVariants
 * with base64 images: the "base" kind goes to Avatar and other kinds are keyed by name.
 */
using System.Text.Json.Serialization;

namespace ZalleVo;

public class Member {
    public string Id { get; set; } = "";
    public string UserName { get; set; } = "";
    public string Name { get; set; } = "";
    public string CharacterId { get; set; } = "";
    public string CharacterName { get; set; } = "";
    public string Bio { get; set; } = "";
    public string Emotion { get; set; } = "auto";
    public string? Avatar { get; set; }
    public long AvatarRevision { get; set; }
    /// <summary>
    /// Excluded from JSON reading and writing.
    /// </summary>
    [JsonIgnore]
    public string? LocalEmotion { get; set; }
    public Dictionary<string, string> AvatarVariants { get; set; } = new();
    public string[] AvatarKinds { get; set; } = Array.Empty<string>();
    public bool Blocked { get; set; }
    public bool Typing { get; set; }
    public DateTimeOffset LastActivity { get; set; }
    public ToneRules ToneRules { get; set; } = new();
}
