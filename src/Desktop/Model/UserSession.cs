using Desktop.Model.Abstract;
using Desktop.Model.Dictionaries;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations.Schema;

namespace Desktop.Model;

/// <summary>
/// A participant's folder of campaign materials. Its files lie under Settings.RootDir in the
/// folder named by DataPath.
/// </summary>
public class UserSession : BaseEntity
{
    public DateTime? ArchiveDate { get; set; }

    public Guid? CandidateCampaignId { get; set; }

    [JsonIgnore]
    public Campaign? CandidateCampaign { get; set; }

    public Guid? CandidateCommissionId { get; set; }

    [JsonIgnore]
    public Commission? CandidateCommission { get; set; }

    public string? Participant { get; set; }

    public string? ParticipantAddress { get; set; }

    public Guid? ParticipantRegionId { get; set; }

    [JsonIgnore]
    public SubjectRF? ParticipantRegion { get; set; }

    public bool? IsAgent { get; set; }

    public string? Position { get; set; }

    public string? SubmitName { get; set; }

    public ICollection<Material> Materials { get; set; } = new HashSet<Material>();

    /// <summary>
    /// Name of the session's folder under Settings.RootDir.
    /// </summary>
    [NotMapped]
    [JsonIgnore]
    public string DataPath => Id.ToString();

    /// <summary>
    /// Program version that exported the session; it travels in the exported JSON only.
    /// </summary>
    [NotMapped]
    public string? SpoVersion { get; set; }
}
