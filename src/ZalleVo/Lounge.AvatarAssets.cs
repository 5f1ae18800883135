/*
 * Fetches avatar images for the members a view needs and caches them as base64 strings. It gathers
 * the current room's members, the user and recent direct contacts, downloads each asset kind once
 * per member id, copies the result onto every matching Member, then trims the cache.
 */
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Windows.Media.Animation;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
namespace ZalleVo;

public partial class Lounge:Window {
    /// <summary>
    /// Because ?? binds tighter than ?:, outside home mode the selected room is used, falling back
    /// to the first room; room is null when there are no rooms.
    /// </summary>
    private async Task LoadAvatarAssets(Snapshot value) { value.Me.Typing = InputTyping; var room = homeMode ? value.Rooms.FirstOrDefault(r => r.Direct) : value.Rooms.FirstOrDefault(r => r.Id == (selected ?? "")) ?? value.Rooms.FirstOrDefault();
        var wanted = (room?.Members.Where(m => !m.Blocked).Take(8) ?? Enumerable.Empty<Member>()).Append(value.Me).Select(m => m.Id).ToHashSet();
        var selectedMembers = (room?.Members.Where(m => wanted.Contains(m.Id)) ?? Enumerable.Empty<Member>()).Append(value.Me).Concat(homeMode ? Enumerable.Empty<Member>() : value.Rooms.Where(r => r.Direct).OrderByDescending(r=>r.At).Take(5).Select(r=>r.Members.FirstOrDefault()).OfType<Member>());
        // The key includes revision and character id, so a new revision misses the cache and
        // downloads again.
        foreach (var g in selectedMembers.GroupBy(m => m.Id)) { var sample = g.First(); foreach (var kind in sample.AvatarKinds) { var key = $"{server}/{sample.Id}/{sample.CharacterId}/{sample.AvatarRevision}/{kind}";
        if (!avatarCache.TryGetValue(key, out var cached)) { try {
            // A failed download skips only this kind; the members keep whatever image they had for
            // it.
            cached = Convert.ToBase64String(await http.GetByteArrayAsync(server + (sample.CharacterId.Length > 0 ? $"/api/character-assets/{sample.Id}/{sample.CharacterId}/{kind}" : "/api/avatar-assets/" + sample.Id + "/" + kind))); avatarCache[key] = cached; } catch { continue; } }
        foreach (var member in g) { if (kind=="base") member.Avatar = cached; else member.AvatarVariants[kind]=cached; } } }
        // Size is counted in base64 characters, and entries are dropped one at a time until the
        // total is 256 MiB or less.
        while (avatarCache.Sum(kv => (long)kv.Value.Length) > 256L * 1024 * 1024) avatarCache.Remove(avatarCache.Keys.First()); }
}
