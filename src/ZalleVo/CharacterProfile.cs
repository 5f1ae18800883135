global using CharacterAvatar = ZalleVo.CharacterProfile;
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
    /// <summary>
    /// "preset" (a preset colour, named in Preset) or "custom"; ShareMode tells how a shared one
    /// may be used.
    /// </summary>
    public string Kind { get; set; } = "";
    public string Preset { get; set; } = "";
    public string ShareMode { get; set; } = "";
}

