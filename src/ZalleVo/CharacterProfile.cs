using System.Text.Json;

namespace ZalleVo;

/// <summary>
/// Plain data holder for a character profile; Kinds defaults to an empty array.
/// </summary>
public class CharacterProfile {
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public bool IsDefault { get; set; }
    public string[] Kinds { get; set; } = [];
    public long Revision { get; set; }
}
