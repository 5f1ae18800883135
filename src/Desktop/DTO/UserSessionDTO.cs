/*
 * Maps a UserSession's participant, campaign, commission and archive fields into a transfer
 * object, or is built by JSON deserialization through the parameterless constructor. Its materials
 * are included only when deepLevel is positive.
 */
using Desktop.Model;
using Desktop.Model.Dictionaries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;


namespace Desktop.DTO;

public class UserSessionDTO
{

    public UserSessionDTO(UserSession userSession, int deepLevel = 0)
    {
        Id = userSession.Id;
        CandidateCampaignId = userSession.CandidateCampaignId;
        CandidateCommissionId = userSession.CandidateCommissionId;
        Participant = userSession.Participant;
        ParticipantAddress = userSession.ParticipantAddress;
        ParticipantRegionId = userSession.ParticipantRegionId;
        IsAgent = userSession.IsAgent;
        Position = userSession.Position;
        SubmitName = userSession.SubmitName;
        ArchiveDate = userSession.ArchiveDate;

        // Depth passes down one level. deepLevel 2 gives materials built at depth 1, which include
        // their file lists, while deepLevel 1 gives materials with customers but no files.
        if (deepLevel-- > 0)
        {
            // A null Materials collection leaves the list null rather than empty.
            Materials = userSession.Materials?.Select(e => new MaterialDTO(e, deepLevel)).ToList();
        }
    }

    [JsonConstructor]
    public UserSessionDTO()
    {
    }

    public Guid Id { get; set; }

    public Guid? CandidateCampaignId { get; set; }
    public Guid? CandidateCommissionId { get; set; }

    public string Participant { get; set; }

    public string ParticipantAddress { get; set; }

    public Guid? ParticipantRegionId { get; set; }

    public bool? IsAgent { get; set; }

    public string Position { get; set; }

    public string SubmitName { get; set; }

    public DateTime? ArchiveDate { get; set; }

    public List<MaterialDTO> Materials { get; set; }
}
