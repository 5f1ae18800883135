/*
 * Describes one file, taken either from a stored DigitalImage, keeping its Id, order and big-file
 * flag, or from a file on disk, which has no Id and order 0.
 */
using Desktop.Model.Abstract;
using System;
using System.IO;
using System.Text.Json.Serialization;


namespace Desktop.DTO;

public class FileInfoDTO
{
    [JsonConstructor]
    public FileInfoDTO() { }

    public FileInfoDTO(DigitalImage image)
    {
        this.Id = image.Id;
        this.Name = image.Name;
        this.Path = image.Path;

        this.IsBigFile = image.IsBigFile;
        this.OrderNumber = image.OrderNumber;
    }

    internal FileInfoDTO(FileInfo fileInfo)
    {
        this.Id = null;
        this.Name = fileInfo.Name;
        this.Path = fileInfo.FullName;

        // Files over 4194304 bytes count as big; a file of exactly that length does not.
        this.IsBigFile = fileInfo.Length > 4194304;
        this.OrderNumber = 0;
    }

    public Guid? Id { get; set; }
    public string Name { get; set; }
    public string Path { get; set; }

    public bool IsBigFile { get; set; }
    public int OrderNumber { get; set; }
}
