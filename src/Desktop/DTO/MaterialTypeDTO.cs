/*
 * Copies a MaterialType's Id, Name and Code. At positive deepLevel it also maps its subtypes and
 * producer types, which map types back again, so the depth bounds this mutual recursion.
 */
using Desktop.Model.Dictionaries;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Desktop.DTO;

public class MaterialTypeDTO
{
    public MaterialTypeDTO(MaterialType materialType, int deepLevel = 0)
    {
        Id = materialType.Id;
        Name = materialType.Name;
        Code = materialType.Code;

        // With deepLevel 2, subtypes and producer types are built at depth 1, and their
        // MaterialTypes are built at depth 0, where the recursion stops.
        if (deepLevel-- > 0)
        {
            MaterialSubtypes = materialType.MaterialSubtypes?.Select(e => new MaterialSubtypeDTO(e, deepLevel)).ToList();
            ProducerTypes = materialType.ProducerTypes?.Select(e => new ProducerTypeDTO(e, deepLevel)).ToList();
        }
    }

    public Guid Id { get; set; }

    public string Name { get; set; }

    public int Code { get; set; }

    public List<MaterialSubtypeDTO> MaterialSubtypes { get; set; }

    public List<ProducerTypeDTO> ProducerTypes { get; set; }
}
