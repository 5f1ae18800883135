/*
 * Flattens an exception into serializable fields: its type's short name, message and stack trace,
 * a fixed Code of 500, and the given source or else the exception's own Source.
 */
using System;


namespace Desktop.DTO;

public class ErrorInfoDTO
{
    public ErrorInfoDTO(Exception ex, string? source = null)
    {
        this.Type = ex.GetType().Name;
        this.Code = 500;
        this.Source = source ?? ex.Source;
        this.Message = ex.Message;
        this.StackTrace = ex.StackTrace;
    }

    public string Type { get; set; }
    public int Code { get; set; }
    public string Source { get; set; }
    public string Message { get; set; }
    public string StackTrace { get; set; }
}
