/*
 * Carries one flag, hasScanFilter, as the options for an open dialog request.
 */
using System.Text.Json.Serialization;


namespace Desktop.DTO.Electron;

public class OpenDialogOptionsDTO
{
    public bool hasScanFilter { get; set; }
}
