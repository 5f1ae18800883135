/*
 * Carries a customer record both ways: one constructor copies every field from a Customer model,
 * and the parameterless one lets JSON deserialization build the object and fill its setters.
 */
using Desktop.Model;
using System;
using System.Text.Json.Serialization;


namespace Desktop.DTO;

public class CustomerDTO
{
    /// <summary>
    /// Marked for System.Text.Json, so it is chosen over the Customer constructor when reading
    /// JSON.
    /// </summary>
    [JsonConstructor]
    public CustomerDTO()
    {
    }

    public CustomerDTO(Customer customer)
    {
        Id = customer.Id;
        Name = customer.Name;
        OrderNumber = customer.OrderNumber;
        Address = customer.Address;
        MaterialId = customer.MaterialId;
        TypeId = customer.TypeId;
        RegionId = customer.RegionId;
    }

    public Guid? Id { get; set; }
    public string Name { get; set; }
    public int OrderNumber { get; set; }
    public string Address { get; set; }
    public Guid? MaterialId { get; set; }
    public Guid? TypeId { get; set; }
    public Guid? RegionId { get; set; }
}
