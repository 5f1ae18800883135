using Desktop.Model.Abstract;
using Newtonsoft.Json;

namespace Desktop.Model.Dictionaries;

/// <summary>
/// Election campaign of a session's reference list (VI_VIBORYREFER).
/// </summary>
public class Campaign : BaseEntity
{
    public Guid UserSessionId { get; set; }

    [JsonIgnore]
    public UserSession UserSession { get; set; }

    public string Vrn { get; set; }

    public string Name { get; set; }

    public string? ShortName { get; set; }

    public DateTime Date { get; set; }
}
