/*
 * Copies a Commission's Id, Name, NameVP and Vrn into a plain object with settable properties; a
 * null commission throws as soon as its first field is read.
 */
using Desktop.Model.Dictionaries;
using System;


namespace Desktop.DTO;

public class CommissionDTO
{
    public Guid Id { get; set; }

    /// <summary>
    /// Кого
    /// </summary>
    public string Name { get; set; }
    public string NameVP { get; set; }

    /// <summary>
    /// Номер ВРН
    /// </summary>
    public string Vrn { get; set; }

    public CommissionDTO(Commission comission)
    {
        Id = comission.Id;
        Name = comission.Name;
        NameVP = comission.NameVP;
        Vrn = comission.Vrn;
    }

}
