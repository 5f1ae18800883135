/*
 * Checks for, downloads, verifies and installs a newer desktop build. Check fetches and validates
 * release JSON, then on request streams the ZIP into a per-job folder, verifies and stages it,
 * copies the running program into a runner folder, writes an UpdatePlan and starts that runner
 * with --apply-update before shutting down. Apply, in the runner, waits for the old app to exit,
 * backs up and swaps ProgramFiles, relaunches the new build and restores the backup if it fails to
 * report ready.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;

namespace ZalleVo;

public static class ClientUpdate
{
    public const string CurrentVersion = "0.8.32";
    public const string Origin = "https://app.example";
    /// <summary>
    /// The files backed up, replaced, restored, copied to the runner and required in the ZIP.
    /// </summary>
    public static readonly string[] ProgramFiles = [
        "Desktop.exe","Desktop.dll","Desktop.deps.json","Desktop.runtimeconfig.json"];
    static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };
    public static string? ReadyFile;

    /// <summary>
    /// Writes the version to the marker once, then clears the path so later calls do nothing.
    /// </summary>
    public static void NotifyReady() { if (ReadyFile is not null) { File.WriteAllText(ReadyFile, CurrentVersion); ReadyFile = null; } }
    /// <summary>
    /// An unparsable version is never newer; "0.9" returns true, "beta" false.
    /// </summary>
    public static bool IsNewer(string version) => Version.TryParse(version, out var latest) && latest > Version.Parse(CurrentVersion);
    /// <summary>
    /// With redirects off, a 3xx reply is not followed and fails the success check at each call
    /// site.
    /// </summary>
    static HttpClient Http() => new(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(30) };

    /// <summary>
    /// Requires a parsable version, a size from 1 byte to 50 MiB, a 64-digit hex hash, and an https
    /// URL on port 443 at Origin's host with no user info and exactly the expected path.
    /// </summary>
    public static void ValidateRelease(ClientRelease release)
    {
        if (!Version.TryParse(release.Version, out _) || release.Size <= 0 || release.Size > 50L*1024*1024
            || release.Sha256.Length != 64 || !release.Sha256.All(Uri.IsHexDigit))
            throw new InvalidDataException("업데이트 정보 형식이 올바르지 않습니다.");
        var uri = new Uri(release.DownloadUrl);
        var origin = new Uri(Origin);
        if (uri.Scheme != "https" || uri.Host != origin.Host || uri.Port != 443 || uri.UserInfo.Length != 0
            || uri.AbsolutePath != "/ZalleVo-Test-20261003.zip")
            throw new InvalidDataException("공식 업데이트 주소가 아닙니다.");
    }

    /// <summary>
    /// Length and SHA-256 of the whole download are checked before the archive is opened, so a
    /// truncated or altered file never reaches extraction.
    /// </summary>
    public static void ExtractVerified(string zipPath, string stage, ClientRelease release)
    {
        ValidateRelease(release);
        using (var expected = File.OpenRead(zipPath))
        {
            // ToHexString yields uppercase, hence the case-insensitive comparison.
            var actual = Convert.ToHexString(SHA256.HashData(expected));
            if (expected.Length != release.Size || !actual.Equals(release.Sha256, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("다운로드 파일 검증에 실패했습니다. 기존 버전을 유지합니다.");
        }
        using var archive = System.IO.Compression.ZipFile.OpenRead(zipPath);
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase); long total = 0;
        foreach (var entry in archive.Entries)
        {
            // Names must match exactly (ordinal), so a nested path or other casing is rejected;
            // names may not repeat, one entry may declare at most 50 MiB and all together 80 MiB
            // uncompressed.
            if (!ProgramFiles.Contains(entry.FullName, StringComparer.Ordinal) && entry.FullName != "시작 안내.txt") throw new InvalidDataException("업데이트 ZIP에 허용되지 않은 파일이 있습니다.");
            if (!seen.Add(entry.FullName) || entry.Length > 50L*1024*1024 || (total += entry.Length) > 80L*1024*1024) throw new InvalidDataException("업데이트 ZIP 크기 또는 파일 구성이 올바르지 않습니다.");
        }
        if (ProgramFiles.Any(file => !seen.Contains(file))) throw new InvalidDataException("업데이트 실행 파일이 누락되었습니다.");
        Directory.CreateDirectory(stage);
        // Only program files are extracted, overwriting; the allowed text file stays in the ZIP.
        foreach (var required in ProgramFiles) archive.GetEntry(required)!.ExtractToFile(Path.Combine(stage, required), true);
    }

    /// <summary>
    /// Every installed file is backed up before any is overwritten, so a missing file throws with
    /// nothing changed; if copying or verify fails, all backups are copied back and the exception
    /// rethrown.
    /// </summary>
    public static void InstallFiles(UpdatePlan plan, Action? verify = null)
    {
        Directory.CreateDirectory(plan.BackupDirectory);
        foreach (var file in ProgramFiles)
        {
            var installed = Path.Combine(plan.InstallDirectory, file);
            var update = Path.Combine(plan.StageDirectory, file);
            if (!File.Exists(installed) || !File.Exists(update)) throw new IOException("실행 파일이 누락되었습니다. ZIP을 모두 풀어 실행하세요.");
            File.Copy(installed, Path.Combine(plan.BackupDirectory, file), true);
        }
        try
        {
            foreach (var file in ProgramFiles) File.Copy(Path.Combine(plan.StageDirectory, file), Path.Combine(plan.InstallDirectory, file), true);
            verify?.Invoke();
        }
        catch { foreach (var file in ProgramFiles) File.Copy(Path.Combine(plan.BackupDirectory, file), Path.Combine(plan.InstallDirectory, file), true); throw; }
    }

    static Process Launch(string directory, params string[] args)
    {
        // The Korean-named executable wins when present, else Desktop.exe; ArgumentList keeps each
        // argument, spaces included, as one.
        var start = new ProcessStartInfo(Path.Combine(directory, File.Exists(Path.Combine(directory, "이세계톡.exe")) ? "이세계톡.exe" : "Desktop.exe"))
            { WorkingDirectory = directory, UseShellExecute = false };
        foreach (var arg in args) start.ArgumentList.Add(arg);
        return Process.Start(start) ?? throw new IOException("앱을 다시 실행하지 못했습니다.");
    }

    static async Task<bool> Ready(Process process, string marker)
    {
        // Polls every 100 ms up to 200 times, about 20 seconds, returning false early if the
        // process exits first.
        for (var i = 0; i < 200; i++) { if (File.Exists(marker)) return true; if (process.HasExited) return false; await Task.Delay(100); }
        return false;
    }

    public static async Task Apply(string planPath)
    {
        // installed marks a finished InstallFiles, after which failures must restore the backup;
        // InstallFiles restores its own failures.
        UpdatePlan? plan = null; Process? next = null; var installed = false;
        try
        {
            plan = JsonSerializer.Deserialize<UpdatePlan>(File.ReadAllText(planPath), Json) ?? throw new IOException("업데이트 계획을 읽을 수 없습니다.");
            if (Path.GetFullPath(plan.InstallDirectory) == Path.GetFullPath(AppContext.BaseDirectory)) throw new IOException("업데이트 도우미는 별도 폴더에서 실행해야 합니다.");
            // An already exited parent makes GetProcessById throw ArgumentException, which is
            // ignored; a parent still running after 30 seconds cancels the wait and reaches the
            // outer handler before anything is installed.
            try { using var parent = Process.GetProcessById(plan.ParentId); using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30)); await parent.WaitForExitAsync(timeout.Token); }
            catch (ArgumentException) { }
            // Another app process, under either name, running from the install folder stops the
            // update; processes whose module cannot be read throw Win32Exception and are skipped.
            foreach (var process in Process.GetProcessesByName("Desktop").Concat(Process.GetProcessesByName("이세계톡")))
                using (process) try { if (process.Id != Environment.ProcessId && Path.GetDirectoryName(Path.GetFullPath(process.MainModule!.FileName))!.Equals(Path.TrimEndingDirectorySeparator(Path.GetFullPath(plan.InstallDirectory)), StringComparison.OrdinalIgnoreCase)) throw new IOException("같은 폴더의 다른 이세계톡 창을 닫고 다시 업데이트하세요."); } catch (System.ComponentModel.Win32Exception) { }
            InstallFiles(plan); installed = true;
            next = Launch(plan.InstallDirectory, "--update-ready", plan.ReadyFile);
            // Without the marker the new build is killed and the outer handler rolls back.
            if (!await Ready(next, plan.ReadyFile))
            { if (!next.HasExited) { next.Kill(); await next.WaitForExitAsync(); } throw new IOException("새 버전을 시작하지 못해 이전 버전으로 복구했습니다."); }
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(planPath)!, "result.txt"), "updated " + CurrentVersion);
        }
        catch (Exception error)
        {
            if (installed && plan is not null)
            {
                try
                {
                    // A still-running new build is stopped before the backups are copied back; if
                    // restoring fails, the backup folder is shown.
                    if (next?.HasExited == false) { next.Kill(); await next.WaitForExitAsync(); }
                    foreach (var file in ProgramFiles) File.Copy(Path.Combine(plan.BackupDirectory, file), Path.Combine(plan.InstallDirectory, file), true);
                }
                catch (Exception rollback) { MessageBox.Show("자동 복구에 실패했습니다. 백업 위치: " + plan.BackupDirectory + "\n" + rollback.Message, "이세계톡 · 복구 안내"); }
            }
            MessageBox.Show(error.Message + "\n이전 버전으로 다시 실행합니다.", "이세계톡 · 업데이트 실패");
            // The install folder's app is restarted with --skip-update unless the plan was never
            // read.
            if (plan is not null) try { Launch(plan.InstallDirectory, "--skip-update"); } catch (Exception launch) { MessageBox.Show("이세계톡을 직접 실행해 주세요.\n" + launch.Message, "이세계톡"); }
        }
    }

    /// <summary>
    /// Completes true only once the runner was launched; closing, a failed check or no newer
    /// version gives false.
    /// </summary>
    public static async Task<bool> Check(Window? owner = null)
    {
        using var cancel = new CancellationTokenSource();
        var window = new Window { Title = "이세계톡 · 업데이트", Width = 440, SizeToContent = SizeToContent.Height, ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterScreen, Topmost = true };
        if (owner?.IsVisible == true) window.Owner = owner;
        var panel = new StackPanel { Margin = new Thickness(20) };
        window.Content = panel;
        var status = new TextBlock { Text = "최신 버전을 확인하고 있어요…", TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) };
        panel.Children.Add(status);
        var progress = new ProgressBar { Height = 8, IsIndeterminate = true, Margin = new Thickness(0, 0, 0, 12) };
        panel.Children.Add(progress);
        var install = new Button { Content = "업데이트 후 실행", Padding = new Thickness(10), Visibility = Visibility.Collapsed };
        panel.Children.Add(install);
        var skip = new Button { Content = "현재 버전으로 실행", Padding = new Thickness(10), Margin = new Thickness(0, 8, 0, 0) };
        panel.Children.Add(skip);
        // finished keeps only its first result; applying blocks closing during download and
        // install.
        var applying = false; var finished = new TaskCompletionSource<bool>();
        skip.Click += (_, _) => window.Close();
        // Closing while idle cancels the token the version check uses.
        window.Closing += (_, e) => { if (applying) e.Cancel = true; else cancel.Cancel(); };
        window.Closed += (_, _) => finished.TrySetResult(false);
        Floating.Prepare(window, false);
        window.Show();
        ClientRelease? release = null;
        install.Click += async (_, _) =>
        {
            if (release is null || applying) return;
            applying = true; install.IsEnabled = skip.IsEnabled = false;
            try
            {
                status.Text = "업데이트를 내려받고 있어요…"; progress.IsIndeterminate = false;
                // Per-attempt folder under local app data holding client.zip, stage, runner,
                // backup, plan.json and ready.txt.
                var job = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalleVo", "updates", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(job);
                var zipPath = Path.Combine(job, "client.zip");
                using (var http = Http())
                using (var response = await http.GetAsync(release.DownloadUrl + "?sha256=" + release.Sha256, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                {
                    response.EnsureSuccessStatusCode();
                    using var remote = await response.Content.ReadAsStreamAsync(cancel.Token);
                    using var local = File.Create(zipPath);
                    var buffer = new byte[65536]; long received = 0; int count;
                    while ((count = await remote.ReadAsync(buffer, cancel.Token)) > 0)
                    {
                        // Bytes past the declared size abort at once; a short download fails the
                        // length check in ExtractVerified.
                        received += count; if (received > release.Size) throw new IOException("업데이트 파일 크기가 다릅니다.");
                        await local.WriteAsync(buffer.AsMemory(0, count), cancel.Token); progress.Value = 100.0 * received / release.Size;
                    }
                }
                status.Text = "파일을 검증하고 있어요…";
                var stage = Path.Combine(job, "stage"); ExtractVerified(zipPath, stage, release);
                var current = AppContext.BaseDirectory;
                // Creating and deleting a throwaway file makes a read-only install folder fail
                // here, while this window can still show it.
                var probe = Path.Combine(current, ".carrot-update-" + Guid.NewGuid().ToString("N")); using (File.Create(probe)) { } File.Delete(probe);
                var runnerDir = Path.Combine(job, "runner"); Directory.CreateDirectory(runnerDir);
                // Apply runs from this copy rather than from the install folder it replaces.
                foreach (var file in ProgramFiles) File.Copy(Path.Combine(current, file), Path.Combine(runnerDir, file));
                var plan = new UpdatePlan(current, stage, Path.Combine(job, "backup"), Environment.ProcessId, Path.Combine(job, "ready.txt"));
                var planFile = Path.Combine(job, "plan.json"); File.WriteAllText(planFile, JsonSerializer.Serialize(plan));
                Launch(runnerDir, "--apply-update", planFile);
                // true is set before Close so the Closed handler's false is ignored, and applying
                // is cleared so the close is not blocked.
                finished.TrySetResult(true); applying = false; window.Close(); Application.Current.Shutdown();
            }
            catch (Exception error)
            {
                applying = false;
                status.Text = "업데이트하지 못했습니다. 기존 버전은 유지됩니다.\n" + error.Message;
                install.IsEnabled = skip.IsEnabled = true; progress.IsIndeterminate = false;
            }
        };
        try
        {
            using var http = Http();
            // The check has its own 8 second limit, also cancelled with the window.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancel.Token); timeout.CancelAfter(TimeSpan.FromSeconds(8));
            var json = await http.GetStringAsync(Origin + "/client-update.json?t=" + DateTimeOffset.UtcNow.ToUnixTimeSeconds(), timeout.Token);
            if (json.Length > 16384) throw new IOException("업데이트 정보가 너무 큽니다.");
            release = JsonSerializer.Deserialize<ClientRelease>(json, Json) ?? throw new IOException("업데이트 정보가 없습니다.");
            ValidateRelease(release);
            // A window closed mid-check has already produced false.
            if (cancel.IsCancellationRequested) return await finished.Task;
            // The up-to-date message appears only when an owner was passed.
            if (!IsNewer(release.Version)) { window.Close(); if (owner is not null) MessageBox.Show("현재 최신 버전입니다. (" + CurrentVersion + ")", "이세계톡"); return false; }
            progress.IsIndeterminate = false;
            status.Text = $"새 버전 {release.Version}이 있습니다. (현재 {CurrentVersion})\n\n{release.Notes}\n\n업데이트 후 앱이 다시 시작됩니다.";
            install.Visibility = Visibility.Visible;
        }
        catch (Exception error) { if (!cancel.IsCancellationRequested) { status.Text = "업데이트를 확인하지 못했습니다. 현재 버전으로 실행할 수 있어요.\n" + error.Message; progress.IsIndeterminate = false; } }
        return await finished.Task;
    }
}
