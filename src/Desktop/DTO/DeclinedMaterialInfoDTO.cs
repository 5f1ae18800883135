/*
 * Holds two declined-info texts for the material with the given MaterialId; it has only a
 * parameterless constructor, marked for JSON deserialization.
 */
using System;
using System.Text.Json.Serialization;


namespace Desktop.DTO;

public class DeclinedMaterialInfoDTO
{
    [JsonConstructor]
    public DeclinedMaterialInfoDTO()
    {
    }

    public Guid MaterialId { get; set; }
    public string DeclinedDataAndAppsInfo { get; set; }
    public string DeclinedLegalRequirementsInfo { get; set; }
}
