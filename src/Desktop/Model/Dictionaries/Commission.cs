using Desktop.Model.Abstract;
using Newtonsoft.Json;

namespace Desktop.Model.Dictionaries;

/// <summary>
/// Election commission of a session's reference list (VI_KOMISSIA).
/// </summary>
public class Commission : BaseEntity
{
    public Guid UserSessionId { get; set; }

    [JsonIgnore]
    public UserSession UserSession { get; set; }

    public string Vrn { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Name in the accusative case
    /// </summary>
    public string? NameVP { get; set; }
}
