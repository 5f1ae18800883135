/*
 * Copies a Campaign's Id, Name, Vrn and Date into a plain object of settable properties; the
 * constructor reads each field from a non-null campaign.
 */
using Desktop.Model.Dictionaries;
using System;


namespace Desktop.DTO;

public class CampaignDTO
{
    public Guid Id { get; set; }

    public string? Name { get; set; }

    public string? Vrn { get; set; }

    public DateTime Date { get; set; }

    public CampaignDTO(Campaign campaign)
    {
        this.Id = campaign.Id;
        this.Name = campaign.Name;
        this.Vrn = campaign.Vrn;
        this.Date = campaign.Date;
    }
}
