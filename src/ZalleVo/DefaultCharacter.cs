/*
 * Picks a member's avatar image from emotion and speaking state, preferring uploaded images and
 * otherwise bundled default-character assets. Slot chooses the wanted key, ResolveKind maps it to
 * a "user:" or "pack:" source with fallbacks, and Resolve returns Base64 image data.
 */
using System.IO;

namespace ZalleVo;

public static class DefaultCharacter
{
    static readonly string[] Order = ["base", "happy", "neutral", "typing", "sad", "angry", "surprised"];
    static readonly Dictionary<string, string> Bundled = [];

    /// <summary>
    /// Speaking with an emotion outside Order gives "neutral"; silent and not typing gives "base";
    /// LocalEmotion overrides all.
    /// </summary>
    public static string Slot(Member member, string emotion, bool speaking) =>
        member.LocalEmotion ?? (member.Typing ? "typing" : speaking && Order.Contains(emotion) ? emotion : speaking ? "neutral" : "base");

    /// <summary>
    /// Requested "sad" with uploads {happy, typing} returns "user:happy"; with no uploads,
    /// "pack:sad"; "neutral" maps to "pack:base".
    /// </summary>
    public static string ResolveKind(IEnumerable<string> uploaded, string requested)
    {
        var set = uploaded.ToHashSet();
        var first = Order.Contains(requested) ? requested : "neutral";
        if (set.Contains(first)) return "user:" + first;
        foreach (var key in Order.Where(k => k != "typing")) if (set.Contains(key)) return "user:" + key;
        if (set.Contains("typing")) return "user:typing";
        return "pack:" + (first == "neutral" ? "base" : first);
    }

    public static bool Animate(Member member, string emotion, bool speaking)
    {
        var uploaded = member.AvatarVariants.Keys.Where(key => member.AvatarVariants[key].Length > 0).ToList();
        if (!string.IsNullOrEmpty(member.Avatar)) uploaded.Add("base");
        var requested = Slot(member, emotion, speaking);
        var kind = ResolveKind(uploaded, requested);
        return kind != "user:typing" && (speaking || member.LocalEmotion is not null || kind == "user:base") || requested == "typing";
    }

    public static string Resolve(Member member, string emotion, bool speaking)
    {
        var uploaded = member.AvatarVariants.Keys.Where(key => member.AvatarVariants[key].Length > 0).ToList();
        if (!string.IsNullOrEmpty(member.Avatar)) uploaded.Add("base");
        var kind = ResolveKind(uploaded, Slot(member, emotion, speaking));
        // Both prefixes are five characters, leaving the bare key.
        var key = kind[5..];
        if (kind.StartsWith("user:"))
            return key == "base" ? member.Avatar : member.AvatarVariants[key];
        // Bundled images load once from resources, PNG for base and GIF otherwise, and are cached
        // as Base64.
        if (!Bundled.TryGetValue(key, out var data))
        {
            using var stream = System.Windows.Application.GetResourceStream(
                new Uri("pack://application:,,,/Desktop;component/Assets/DefaultCharacter/" + key + (key == "base" ? ".png" : ".gif"))).Stream;
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            data = Convert.ToBase64String(copy.ToArray());
            Bundled[key] = data;
        }
        return data;
    }
}
