/*
 * Copies a MaterialShape's Id, Name and integer Code into settable properties; the constructor
 * needs a non-null shape.
 */
using Desktop.Model.Dictionaries;
using System;


namespace Desktop.DTO;

public class MaterialShapeDTO
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public int Code { get; set; }

    public MaterialShapeDTO(MaterialShape materialShape)
    {
        Id = materialShape.Id;
        Name = materialShape.Name;
        Code = materialShape.Code;
    }
}
