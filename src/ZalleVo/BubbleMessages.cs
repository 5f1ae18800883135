/*
 * Decides which chat messages still show as bubbles: a message stays active for 40 seconds after
 * its time and counts as speaking for 6.
 */
namespace ZalleVo;

public static class BubbleMessages {
    public static bool Active(Message? message, DateTimeOffset now) =>
        message is not null && now - message.At < TimeSpan.FromSeconds(40);

    public static bool Speaking(Message? message, DateTimeOffset now) =>
        message is not null && now - message.At < TimeSpan.FromSeconds(6);

    public static HashSet<string> Visible(Room? room, string own, DateTimeOffset now) {
        if (room is null) return [];
        // The user's own latest message counts only when it names no character or names the
        // character on the user's member entry; a null result is dropped by the Active filter
        // before its id is read.
        var ownerCharacter = room.Messages.LastOrDefault(x =>
            x.UserId == own && (x.CharacterId.Length == 0 ||
                                x.CharacterId == room.Members.FirstOrDefault(m => m.Id == own)?.CharacterId));
        return PeerActivity.Select(room, own, now)
            .Select(x => x.Last)
            .Append(ownerCharacter!)
            .Where(x => Active(x, now))
            .Select(x => x.Id)
            .ToHashSet();
    }
}
