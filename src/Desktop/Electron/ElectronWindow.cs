using Microsoft.AspNetCore.Hosting;

namespace Desktop.Electron;

/// <summary>
/// The program's window: the hosting environment it was started in, set at start.
/// </summary>
public static class ElectronWindow
{
    public static IWebHostEnvironment WebEnv { get; set; }
}
