/*
 * Keeps window and character display settings in a JSON file, either the given file or one under
 * the user's local application data folder. Load deserializes the file, replaces dictionaries that
 * came back null and clamps sizes and offsets into fixed ranges. Any failure gives default
 * settings instead. Character returns per-key overrides clamped on each read, or the global sizes
 * when a key has no entry. Save writes back to the path Load was given, or to the default location
 * when none was given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace ZalleVo;

public record CharacterDisplay(double SelfHeight,double ClipHeight,double OffsetY=0,CharacterExposure? Exposure=null,double OffsetX=0);

public class DisplaySettings
{
    public double SelfHeight { get; set; } = 696; public double RoomScale { get; set; } = 2;
    public double PeerVisibleFraction { get; set; } = 1; public string LastRoomId { get; set; } = "";
    public double ClipHeight { get; set; } = 300;
    public double LogHeight { get; set; } = 272;
    public double LogWidth { get; set; } = 410;
    public Dictionary<string,string> EmotionHotkeys { get; set; } = new() { ["auto"]="Ctrl+Alt+1",["happy"]="Ctrl+Alt+2", ["sad"]="Ctrl+Alt+3", ["angry"]="Ctrl+Alt+4", ["surprised"]="Ctrl+Alt+5", ["neutral"]="Ctrl+Alt+6" };
    public Dictionary<string,CharacterDisplay> CharacterSizes { get; set; } = new();
    public Dictionary<string,WindowPosition> Positions { get; set; } = new();
    public double PeerOffsetY { get; set; } = 0;
    public double PeerOffsetX { get; set; } = 0;
    public CharacterExposure? PeerExposure { get; set; }
    public double? Left { get; set; }
    public double? Top { get; set; }
    public double LogOffsetX { get; set; } = 0;
    public double LogOffsetY { get; set; } = 0;
    public bool LogPositionSaved { get; set; } = false;

    public const double MinCharacterScale=.5; public const double MaxCharacterScale=10;
    public const double MinCharacterOffset=-300; public const double MaxCharacterOffset=300;

    string? storagePath;
    public CharacterDisplay Character(string key)
    {
        // A key with no entry gets the global SelfHeight and ClipHeight, with zero offsets and no
        // exposure. Stored entries are clamped on every read, so a saved SelfHeight of 5000 comes
        // back as 3480.
        if (!CharacterSizes.TryGetValue(key, out var size)) return new(SelfHeight, ClipHeight);
        return new(Math.Clamp(size.SelfHeight,174,3480),
            Math.Clamp(size.ClipHeight,150,1000),
            Math.Clamp(size.OffsetY,MinCharacterOffset,MaxCharacterOffset), size.Exposure?.Clamped(), Math.Clamp(size.OffsetX,MinCharacterOffset,MaxCharacterOffset));
    }

    static string PathName => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"ZalleVo","display.json");
    public static DisplaySettings Load(string? file = null)
    {
        try
        {
            // A missing file or unparsable JSON ends up in the catch and yields defaults. A file
            // holding JSON null also yields a fresh instance here.
            var loaded = JsonSerializer.Deserialize<DisplaySettings>(File.ReadAllText(file ?? PathName)) ?? new DisplaySettings();
            loaded.storagePath=file;
            // JSON can set these dictionaries to null explicitly, overriding the initializers, so
            // callers can assume they are non-null.
            loaded.Positions ??= new();
            loaded.CharacterSizes ??= new();
            loaded.SelfHeight=Math.Clamp(loaded.SelfHeight,174,3480);
            loaded.RoomScale=Math.Clamp(loaded.RoomScale,MinCharacterScale,MaxCharacterScale);
            loaded.PeerOffsetX=Math.Clamp(loaded.PeerOffsetX,MinCharacterOffset,MaxCharacterOffset);
            loaded.PeerOffsetY=Math.Clamp(loaded.PeerOffsetY,MinCharacterOffset,MaxCharacterOffset);
            loaded.PeerVisibleFraction=Math.Clamp(loaded.PeerVisibleFraction,.1,1);
            loaded.ClipHeight=Math.Clamp(loaded.ClipHeight,150,1000);
            // Math.Clamp throws when min exceeds max, so Math.Max keeps the upper bound at least
            // 112. With a 200-high work area, 200-124=76 and the height is pinned to 112.
            loaded.LogHeight=Math.Clamp(loaded.LogHeight,112,Math.Max(112,System.Windows.SystemParameters.WorkArea.Height-124));
            loaded.LogWidth=Math.Clamp(loaded.LogWidth,320,Math.Max(320,System.Windows.SystemParameters.WorkArea.Width-36));
            return loaded;
        }
        catch { return new DisplaySettings { storagePath=file }; }
    }
    /// <summary>
    /// Unlike Load, Save lets IO and serialization exceptions reach the caller.
    /// </summary>
    public void Save()
    {
        var file=storagePath??PathName;
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file,JsonSerializer.Serialize(this));
    }
}
