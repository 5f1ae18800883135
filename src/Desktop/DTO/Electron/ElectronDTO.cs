/*
 * Pairs a result value of any reference type with optional error details; Error stays null unless
 * one is passed.
 */
using Desktop.DTO;


namespace Desktop.DTO.Electron;

public class ElectronDTO<T>
    where T : class
{
    public ElectronDTO(T value, ErrorInfoDTO? error = null)
    {
        Value = value;
        Error = error;
    }

    public T? Value { get; set; }
    public ErrorInfoDTO? Error { get; set; }
}
