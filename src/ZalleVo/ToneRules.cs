/*
 * A member's tone settings: a description plus find, replace and suffix strings.
 */
namespace ZalleVo;

public class ToneRules {
    public string Description { get; set; } = "";
    public string Find { get; set; } = "";
    public string Replace { get; set; } = "";
    public string Suffix { get; set; } = "";
}
