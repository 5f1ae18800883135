/*
 * Client state returned by the snapshot endpoint. ServerTime defaults to the local clock, so the
 * computed clock offset is near zero if the server omits it.
 */
namespace ZalleVo;

public class Snapshot {
    public List<CharacterProfile> Characters { get; set; } = new();
    public List<CharacterProfile> SharedCharacters { get; set; } = new();
    public List<ToneJob> ToneJobs { get; set; } = new();
    public Member Me { get; set; } = new();
    public List<Room> Rooms { get; set; } = new();
    public List<OpenRoom> OpenRooms { get; set; } = new();
    public List<Member> Friends { get; set; } = new();
    public List<Member> Requests { get; set; } = new();
    public DateTimeOffset ServerTime { get; set; } = DateTimeOffset.UtcNow;
}
