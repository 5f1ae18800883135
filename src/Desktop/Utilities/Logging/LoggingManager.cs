using Microsoft.Extensions.Configuration;

namespace Desktop.Utilities.Logging;

/// <summary>
/// Says which modules log in detail: the "LoggedModules" section of the settings, one flag a module.
/// </summary>
public static class LoggingManager
{
    /// <summary>
    /// The program's configuration, set at start.
    /// </summary>
    public static IConfiguration? Configuration { get; set; }

    public static bool IsModuleLogged(string module)
    {
        return Configuration?.GetValue<bool>($"LoggedModules:{module}") ?? false;
    }
}
