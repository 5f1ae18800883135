/*
 * Copies a CustomerType's Id, Name and integer Code into settable properties; the constructor
 * reads every field from a non-null type.
 */
using Desktop.Model.Dictionaries;
using System;

namespace Desktop.DTO;

public class CustomerTypeDTO
{
    public CustomerTypeDTO(CustomerType type)
    {
        Id = type.Id;
        Name = type.Name;
        Code = type.Code;
    }

    public Guid Id { get; set; }

    public string Name { get; set; }

    public int Code { get; set; }
}
