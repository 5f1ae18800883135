/*
 * Copies a SubjectRF's Id, Name and Code into settable properties; here Code is a string rather
 * than a number.
 */
using Desktop.Model.Dictionaries;
using System;

namespace Desktop.DTO;

public class SubjectRFDTO
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string Code { get; set; }

    public SubjectRFDTO(SubjectRF subjectRF)
    {
        Id = subjectRF.Id;
        Name = subjectRF.Name;
        Code = subjectRF.Code;
    }
}
