using Desktop.Model.Abstract;
using Newtonsoft.Json;

namespace Desktop.Model.Dictionaries;

/// <summary>
/// Region of a session's reference list (VI_ATE_HISTORY).
/// </summary>
public class SubjectRF : BaseEntity
{
    public Guid UserSessionId { get; set; }

    [JsonIgnore]
    public UserSession UserSession { get; set; }

    public string Name { get; set; }

    public string Code { get; set; }
}
