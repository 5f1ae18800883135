/*
 * Mutable record of one job on a room's text, holding the original, a state string, an optional
 * error, attempts, creation time and id.
 */
namespace ZalleVo;

public class ToneJob {
    public string RoomId { get; set; } = "";
    public string RoomTitle { get; set; } = "";
    public string Original { get; set; } = "";
    public string State { get; set; } = "";
    public string? Error { get; set; }
    public int Attempts { get; set; }
    public DateTimeOffset Created { get; set; }
    public string Id { get; set; } = "";
}
