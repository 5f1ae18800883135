/*
 * A chat room with its members and messages; LoadAvatarAssets uses Direct rooms in home mode and
 * sorts them by At to find recent contacts.
 */
namespace ZalleVo;

public class Room {
    public string Id { get; set; } = "";
    public string Title { get; set; } = "";
    public List<Member> Members { get; set; } = new();
    public List<Message> Messages { get; set; } = new();
    public bool Direct { get; set; }
    public bool IsPublic { get; set; }
    public DateTimeOffset At { get; set; }
    public int Unread { get; set; }
    public bool AllowSharedCharacters { get; set; }
    public bool MyCharacterOptOut { get; set; }
}
