using System.Windows;

namespace ZalleVo;

/// <summary>
/// The start: ClientUpdate's arguments first, then the update check, then the main window and its
/// login (demo mode when no server session is started).
/// </summary>
public class App : Application
{
    [STAThread]
    public static void Main() => new App().Run();

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // No window is open while the update check and the login run, so only an explicit
        // shutdown or the main window's close ends the program.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        var args = e.Args;
        var at = Array.IndexOf(args, "--apply-update");
        if (at >= 0 && at + 1 < args.Length)
        {
            await ClientUpdate.Apply(args[at + 1]);
            Shutdown();
            return;
        }
        var ready = Array.IndexOf(args, "--update-ready");
        if (ready >= 0 && ready + 1 < args.Length) ClientUpdate.ReadyFile = args[ready + 1];
        // Check returns true when an update takes over; it has already asked the program to end.
        else if (!args.Contains("--skip-update") && await ClientUpdate.Check()) return;
        var lounge = new Lounge();
        MainWindow = lounge;
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        ClientUpdate.NotifyReady();
        if (!lounge.StartLogin()) lounge.Show();
    }
}
