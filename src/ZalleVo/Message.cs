/*
 * One chat message in a room, with sender, text, emotion, time and read counts; UnreadReaders is
 * nullable, so a missing value differs from zero.
 */
namespace ZalleVo;

public class Message {
    public string Id { get; set; } = "";
    public string ClientId { get; set; } = "";
    public string UserId { get; set; } = "";
    public string Name { get; set; } = "";
    public string Text { get; set; } = "";
    public string Emotion { get; set; } = "neutral";
    public bool System { get; set; }
    public string CharacterId { get; set; } = "";
    public string CharacterName { get; set; } = "";
    public DateTimeOffset At { get; set; }
    public int Reads { get; set; }
    public int? UnreadReaders { get; set; }
}
