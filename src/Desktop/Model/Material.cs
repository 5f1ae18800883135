/*
 * Stores one material of a session. Apart from its session id and order number, every field is
 * nullable, so any of them may stay unset. Each dictionary reference is a nullable id beside a
 * navigation that JSON serialization skips, and the material's files and customers hang off it as
 * collections.
 */
using Desktop.Model.Abstract;
using Desktop.Model.Dictionaries;
using Newtonsoft.Json;

namespace Desktop.Model;

/// <summary>
/// One campaign material of a session, with its producer, payment, files and customers.
/// </summary>
public class Material : BaseEntity
{
    public Guid UserSessionId { get; set; }

    /// <summary>
    /// JsonIgnore on this back reference keeps Material and UserSession.Materials from serializing
    /// each other in a loop. The other navigations are skipped the same way, so the JSON carries
    /// only their ids.
    /// </summary>
    [JsonIgnore]
    public UserSession UserSession { get; set; }

    public bool? IsValid { get; set; }

    public bool? Approved { get; set; }

    public int OrderNumber { get; set; }

    public string? Description { get; set; }

    public Guid? MaterialShapeId { get; set; }

    [JsonIgnore]
    public MaterialShape? MaterialShape { get; set; }

    public Guid? MaterialTypeId { get; set; }

    [JsonIgnore]
    public MaterialType? MaterialType { get; set; }

    public Guid? MaterialSubtypeId { get; set; }

    [JsonIgnore]
    public MaterialSubtype? MaterialSubtype { get; set; }

    public Guid? ProducerTypeId { get; set; }

    [JsonIgnore]
    public ProducerType? ProducerType { get; set; }

    public bool? ManufacturedOnOwnEquipment { get; set; }

    public string? ProducerName { get; set; }

    public string? ProducerLastName { get; set; }

    public string? ProducerMiddleName { get; set; }

    public string? ProducerAddress { get; set; }

    public Guid? ProducerRegionId { get; set; }

    [JsonIgnore]
    public SubjectRF? ProducerRegion { get; set; }

    public string? ProducerInn { get; set; }

    public string? NumberContract { get; set; }

    public DateTime? DateContract { get; set; }

    public DateTime? ReleaseDate { get; set; }

    public int? Edition { get; set; }

    public DateTime? PaymentDate { get; set; }

    public decimal? Price { get; set; }

    public string? BillNumber { get; set; }

    public bool? PaidFromFund { get; set; }

    public bool? IsAgent { get; set; }

    public string? DeclinedDataAndAppsInfo { get; set; }

    public string? DeclinedLegalRequirementsInfo { get; set; }

    public ICollection<DigitalImage> Images { get; set; } = new HashSet<DigitalImage>();

    /// <summary>
    /// Deleting a material deletes its customers, because the Customers foreign key on MaterialId
    /// cascades (AddCustomers).
    /// </summary>
    public ICollection<Customer> Customers { get; set; } = new HashSet<Customer>();
}
