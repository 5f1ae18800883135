/*
 * Holds a producer's name parts, address, Inn, region as text and an optional ProducerTypeId, with
 * no constructor logic or mapping of its own.
 */
using System;


namespace Desktop.DTO;

public class ProducerInfoDTO
{

    public string ProducerName { get; set; }
    public string ProducerLastName { get; set; }
    public string ProducerMiddleName { get; set; }

    public string ProducerAddress { get; set; }

    public string ProducerInn { get; set; }

    public string ProducerRegion { get; set; }

    public Guid? ProducerTypeId { get; set; }
}
