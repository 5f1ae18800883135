/*
 * Maps a Material entity to a flat transfer object, and the parameterless constructor lets JSON
 * deserialization build one back. Scalar fields and customers are always copied. The five file
 * lists are filled only when deepLevel is above zero, each one a filter of material.Images by
 * DigitalImageType. The lists are deferred LINQ queries, so they read material.Images when
 * enumerated, for example during serialization.
 */
using Desktop.Model;
using Desktop.Utilities.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;


namespace Desktop.DTO;

public class MaterialDTO
{
    /// <summary>
    /// deepLevel counts how many nested levels to include; at 0 only the scalar fields and
    /// customers are set, so the file lists stay null.
    /// </summary>
    public MaterialDTO(Material material, int deepLevel = 0)
    {
        Id = material.Id;
        UserSessionId = material.UserSessionId;
        IsValid = material.IsValid;
        Approved = material.Approved;
        OrderNumber = material.OrderNumber;
        Description = material.Description;
        MaterialShapeId = material.MaterialShapeId;
        MaterialTypeId = material.MaterialTypeId;
        MaterialSubtypeId = material.MaterialSubtypeId;
        ProducerTypeId = material.ProducerTypeId;
        ManufacturedOnOwnEquipment = material.ManufacturedOnOwnEquipment;
        ProducerName = material.ProducerName;
        ProducerLastName = material.ProducerLastName;
        ProducerMiddleName = material.ProducerMiddleName;
        ProducerAddress = material.ProducerAddress;
        ProducerRegionId = material.ProducerRegionId;
        ProducerInn = material.ProducerInn;
        NumberContract = material.NumberContract;
        DateContract = material.DateContract;
        ReleaseDate = material.ReleaseDate;
        Edition = material.Edition;
        PaymentDate = material.PaymentDate;
        Price = material.Price;
        BillNumber = material.BillNumber;
        PaidFromFund = material.PaidFromFund;
        IsAgent = material.IsAgent;
        DeclinedDataAndAppsInfo = material.DeclinedDataAndAppsInfo;
        DeclinedLegalRequirementsInfo = material.DeclinedLegalRequirementsInfo;

        // Customers are mapped on every call regardless of depth; material.Customers must not be
        // null, since Select throws on a null source.
        Customers = material.Customers.Select(e => new CustomerDTO(e));
        // Post-decrement compares the original value, so deepLevel 1 passes this check and
        // deepLevel 0 or below skips it.
        if (deepLevel-- > 0)
        {
            // Small and Big images go to separate lists; the remaining types are sorted into the
            // payment, agreement and media lists below.
            Images = material.Images.Where(e => e.Type == Model.Abstract.DigitalImageType.Small).Select(e => new FileInfoDTO(e));
            BigImages = material.Images.Where(e => e.Type == Model.Abstract.DigitalImageType.Big).Select(e => new FileInfoDTO(e));

            PaymentsImages = material.Images.Where(e => e.Type == Model.Abstract.DigitalImageType.Payment).Select(e => new FileInfoDTO(e));
            AgreementsImages = material.Images.Where(e => e.Type == Model.Abstract.DigitalImageType.Agreement).Select(e => new FileInfoDTO(e));
            // Both Media and BigMedia images land in MediaImages; FileInfoDTO keeps no type, only
            // the image's IsBigFile flag.
            MediaImages = material.Images.Where(e => e.Type == Model.Abstract.DigitalImageType.Media || e.Type == Model.Abstract.DigitalImageType.BigMedia).Select(e => new FileInfoDTO(e));
        }
    }

    /// <summary>
    /// Used by System.Text.Json when reading a material; every property then comes from the JSON,
    /// and collections absent from it stay null.
    /// </summary>
    [JsonConstructor]
    public MaterialDTO()
    { }

    #region Material

    public Guid? Id { get; set; }
    public Guid UserSessionId { get; set; }
    public bool? IsValid { get; set; }
    public bool? Approved { get; set; }
    public int OrderNumber { get; set; }

    public string? Description { get; set; }

    public Guid? MaterialShapeId { get; set; }
    public Guid? MaterialTypeId { get; set; }
    public Guid? MaterialSubtypeId { get; set; }

    public bool? IsAgent { get; set; }
    #endregion

    #region Customers

    public IEnumerable<CustomerDTO> Customers { get; set; }

    #endregion

    #region Manufacture

    public Guid? ProducerTypeId { get; set; }

    public bool? ManufacturedOnOwnEquipment { get; set; }

    public string? ProducerName { get; set; }
    public string? ProducerLastName { get; set; }
    public string? ProducerMiddleName { get; set; }

    public string? ProducerAddress { get; set; }
    public Guid? ProducerRegionId { get; set; }

    public string? ProducerInn { get; set; }

    public string? NumberContract { get; set; }

    public DateTime? DateContract { get; set; }

    public DateTime? ReleaseDate { get; set; }

    public int? Edition { get; set; }


    #endregion

    #region Payments

    public DateTime? PaymentDate { get; set; }

    /// <summary>
    /// Price is read and written through NullableDecimalJsonConvertor instead of the default
    /// decimal handling.
    /// </summary>
    [JsonConverter(typeof(NullableDecimalJsonConvertor))]
    public decimal? Price { get; set; }

    public string? BillNumber { get; set; }

    public bool? PaidFromFund { get; set; }

    #endregion

    #region FILES

    public IEnumerable<FileInfoDTO> Images { get; set; }
    public IEnumerable<FileInfoDTO> BigImages { get; set; }
    public IEnumerable<FileInfoDTO> MediaImages { get; set; }
    public IEnumerable<FileInfoDTO> PaymentsImages { get; set; }
    public IEnumerable<FileInfoDTO> AgreementsImages { get; set; }

    #endregion

    #region OTHER
    public string DeclinedDataAndAppsInfo { get; set; }
    public string DeclinedLegalRequirementsInfo { get; set; }
    #endregion
}
