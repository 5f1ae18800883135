/*
 * Copies a MaterialSubtype's Id, Name and Code. At positive deepLevel it also copies its
 * MaterialTypes, each built with one level less.
 */
using Desktop.Model.Dictionaries;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Desktop.DTO;

public class MaterialSubtypeDTO
{
    public MaterialSubtypeDTO(MaterialSubtype materialSubtype, int deepLevel = 0)
    {
        this.Id = materialSubtype.Id;
        this.Name = materialSubtype.Name;
        this.Code = materialSubtype.Code;

        // For example, depth 1 lists types built at depth 0, which hold no subtypes; a null
        // MaterialTypes collection leaves the list null.
        if (deepLevel-- > 0)
        {
            MaterialTypes = materialSubtype.MaterialTypes?.Select(e => new MaterialTypeDTO(e, deepLevel)).ToList();
        }
    }

    public Guid Id { get; set; }

    public string Name { get; set; }

    public int Code { get; set; }

    public List<MaterialTypeDTO> MaterialTypes { get; set; }
}
