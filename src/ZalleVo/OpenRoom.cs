/*
 * Holds a room listing's id, title, public flag, member count and timestamp, with no behaviour.
 */
namespace ZalleVo;

public class OpenRoom {
    public string Id { get; set; } = "";
    public string Title { get; set; } = "";
    public bool IsPublic { get; set; }
    public int MemberCount { get; set; }
    public DateTimeOffset At { get; set; }
}
