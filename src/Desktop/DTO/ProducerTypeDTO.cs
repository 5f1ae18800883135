/*
 * Copies a ProducerType's Id, Name and Code, and at positive deepLevel its MaterialTypes with one
 * level less.
 */
using Desktop.Model.Dictionaries;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Desktop.DTO;

public class ProducerTypeDTO
{
    public ProducerTypeDTO(ProducerType producerType, int deepLevel = 0)
    {
        this.Id = producerType.Id;
        this.Name = producerType.Name;
        this.Code = producerType.Code;

        // ToList runs the mapping at once, so each child sees deepLevel already decremented; a
        // null MaterialTypes collection leaves the list null.
        if (deepLevel-- > 0)
        {
            this.MaterialTypes = producerType.MaterialTypes?.Select(e => new MaterialTypeDTO(e, deepLevel)).ToList();
        }
    }

    public Guid Id { get; set; }

    public string Name { get; set; }

    public int Code { get; set; }

    public List<MaterialTypeDTO> MaterialTypes { get; set; }
}
