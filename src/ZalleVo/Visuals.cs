/*
 * Draws a rounded white speech bubble with a tail, supplies a fixed set of frozen theme brushes,
 * and turns short video clips into GIF bytes by running an external ffmpeg executable. Before
 * converting, VideoImport locates that executable in the application folder, then in a per-user
 * cache folder, and downloads it into the cache only when neither copy's SHA-256 matches
 * ConverterHash. Convert writes the GIF to a uniquely named temp file, reads it back into memory
 * and deletes the file whether or not the conversion succeeds.
 */
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media;

namespace ZalleVo;

public sealed class SpeechBubble : System.Windows.Controls.Border
{
    static readonly System.Windows.Media.Pen Outline = new(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(85, 85, 85)), 1);
    System.Windows.Media.Geometry? shape;
    Size drawnSize;

    public bool TailBelow { get; set; }
    /// <summary>
    /// Freezing the shared static pen makes it read-only, so every bubble instance can draw with it
    /// without WPF change tracking.
    /// </summary>
    static SpeechBubble() => Outline.Freeze();

    protected override void OnRender(DrawingContext drawing)
    {
        if (ActualWidth <= 0 || ActualHeight <= 0) return;
        // The unioned geometry is cached and rebuilt only on the first render or when RenderSize
        // differs from the size it was built for.
        if (shape is null || drawnSize != RenderSize)
        {
            drawnSize = RenderSize;
            // The side tail's vertical anchor is 60% of the height, clamped to stay 12 units from
            // each edge: a height of 100 gives 60, and a height of 20 gives Max(12, 12) = 12, then
            // Min(8, 12) = 8.
            var y = Math.Min(ActualHeight - 12, Math.Max(12, ActualHeight * .6));
            System.Windows.Media.Geometry geometry = new System.Windows.Media.StreamGeometry();
            using (var context = ((StreamGeometry)geometry).Open())
            {
                // This closed triangle spans y - 8 to y + 6 at the right edge and tapers to a
                // point 16 units beyond ActualWidth, so it draws outside the control's own bounds.
                context.BeginFigure(new Point(ActualWidth - 2, y - 8), true, true);
                context.LineTo(new Point(ActualWidth + 16, y + 4), true, false);
                context.LineTo(new Point(ActualWidth - 2, y + 6), true, false);
            }
            geometry.Freeze();
            // With TailBelow set, the side tail is discarded and replaced by a triangle centred
            // horizontally that ends one unit above the bottom edge.
            if (TailBelow)
            {
                var x = ActualWidth / 2;
                System.Windows.Media.StreamGeometry below = new System.Windows.Media.StreamGeometry();
                using (var context = below.Open())
                {
                    context.BeginFigure(new Point(x - 10, ActualHeight - 16), true, true);
                    context.LineTo(new Point(x + 3, ActualHeight - 1), true, false);
                    context.LineTo(new Point(x + 10, ActualHeight - 16), true, false);
                }
                below.Freeze();
                geometry = below;
            }
            // The rectangle is inset by half a unit so the 1-unit outline lands on whole pixels,
            // and its corner radius is 18. When the tail is below, the rectangle is 15 units
            // shorter so the tail hangs below it. Max(1, …) keeps the height positive on very
            // small controls.
            shape = new System.Windows.Media.CombinedGeometry(System.Windows.Media.GeometryCombineMode.Union, new System.Windows.Media.RectangleGeometry(new Rect(.5, .5, ActualWidth - 1, Math.Max(1, ActualHeight - (TailBelow ? 15 : 1))), 18, 18), geometry);
            shape.Freeze();
        }
        drawing.DrawGeometry(System.Windows.Media.Brushes.White, Outline, shape);
        // The Border's own drawing comes after the bubble, so any Background or BorderBrush set on
        // it paints on top of the bubble.
        base.OnRender(drawing);
    }
}

public static class Theme
{
    /// <summary>
    /// Parses a hex string such as "#253044" into a colour and freezes the resulting brush so the
    /// static fields can be shared.
    /// </summary>
    static System.Windows.Media.Brush ColorBrush(string color)
    {
        var brush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color));
        brush.Freeze();
        return brush;
    }

    public static readonly System.Windows.Media.Brush Ink = ColorBrush("#253044");
    public static readonly System.Windows.Media.Brush Muted = ColorBrush("#65738A");
    public static readonly System.Windows.Media.Brush Surface = ColorBrush("#FFFFFF");
    public static readonly System.Windows.Media.Brush Soft = ColorBrush("#F4F6FA");
    public static readonly System.Windows.Media.Brush Line = ColorBrush("#E2E7F0");
    public static readonly System.Windows.Media.Brush Accent = ColorBrush("#5264D9");
    public static readonly System.Windows.Media.Brush Own = ColorBrush("#EDF0FF");
}

public static class VideoImport
{
    public const string ConverterHash = "3256173f3f8bffd7df12227c68adf68025edb1832273a9530688a7bb1ed8edec";

    /// <summary>
    /// The extension is lower-cased before the check, so ".MP4" matches as well.
    /// </summary>
    public static bool IsVideo(string path) => ((string[])[".mp4", ".avi", ".mkv", ".wmv", ".mov"]).Contains(Path.GetExtension(path).ToLowerInvariant());

    static async Task<bool> Valid(string path)
    {
        if (!File.Exists(path)) return false;
        await using var file = File.OpenRead(path);
        // Convert.ToHexString returns upper-case hex, so the comparison with the constant ignores
        // case.
        return System.Convert.ToHexString(await SHA256.HashDataAsync(file)).Equals(ConverterHash, StringComparison.OrdinalIgnoreCase);
    }

    public static async Task<string> Converter()
    {
        var installed = Path.Combine(AppContext.BaseDirectory, "ffmpeg.exe");
        if (await Valid(installed)) return installed;
        // The cache folder is named after the expected hash, so a different ConverterHash value
        // leads to a separate folder.
        var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalleVo", "media-tools", ConverterHash);
        Directory.CreateDirectory(directory);
        var path = Path.Combine(directory, "ffmpeg.exe");
        if (await Valid(path)) return path;
        // A GUID-suffixed temp name keeps concurrent downloads apart. The finally block deletes
        // the temp file if it still exists, which covers failures before the move.
        var tmp = $"{path}.{Guid.NewGuid():N}.tmp";
        try
        {
            // Redirects are not followed, so a 3xx answer makes EnsureSuccessStatusCode throw.
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromMinutes(10) };
            using var response = await http.GetAsync("https://media.example/ffmpeg.exe", HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
            await using (var source = await response.Content.ReadAsStreamAsync())
            {
                await using var target = File.Create(tmp);
                var buffer = new byte[65536];
                long length = 0;
                int read;
                while ((read = await source.ReadAsync(buffer)) > 0)
                {
                    length += read;
                    // The download is aborted once it exceeds 125829120 bytes (120 × 1024 × 1024),
                    // counted as the chunks arrive.
                    if (length > 125829120) throw new IOException("영상 변환 도구 크기가 올바르지 않습니다.");
                    await target.WriteAsync(buffer.AsMemory(0, read));
                }
            }
            if (!await Valid(tmp)) throw new IOException("영상 변환 도구 검증에 실패했습니다.");
            // The file replaces any existing file at the cache path only after its hash has
            // matched.
            File.Move(tmp, path, true);
            return path;
        }
        finally { if (File.Exists(tmp)) File.Delete(tmp); }
    }

    public static async Task<byte[]> Convert(string source, double start = 0, double duration = 10, string? converter = null)
    {
        // The source must have a listed extension and be at most 10485760 bytes (10 MiB).
        // FileInfo.Length throws if the file does not exist.
        if (!IsVideo(source) || new FileInfo(source).Length > 10485760) throw new IOException("영상은 MP4/AVI/MKV/WMV/MOV, 10MB 이하를 선택하세요.");
        if (!double.IsFinite(start) || start < 0 || !double.IsFinite(duration) || duration <= 0 || duration > 10) throw new IOException("시작 시간과1~10초 길이를 확인하세요.");
        converter ??= await Converter();
        var output = Path.Combine(Path.GetTempPath(), "carrot-video-" + Guid.NewGuid().ToString("N") + ".gif");
        try
        {
            var info = new System.Diagnostics.ProcessStartInfo(converter)
            {
                UseShellExecute = false, CreateNoWindow = true,
                RedirectStandardError = true, RedirectStandardOutput = true
            };
            // ArgumentList passes each entry as a separate argument, so paths containing spaces
            // need no manual quoting. The filter reduces the clip to 10 fps, fits it within
            // 320×320 and builds a palette from the clip itself.
            foreach (var argument in new[]
            {
                "-nostdin", "-hide_banner", "-loglevel", "error", "-threads", "2",
                "-protocol_whitelist", "file,pipe", "-ss", start.ToString(System.Globalization.CultureInfo.InvariantCulture),
                "-i", Path.GetFullPath(source), "-t", duration.ToString(System.Globalization.CultureInfo.InvariantCulture),
                "-an", "-filter_complex_threads", "1",
                "-vf", "fps=10,scale=320:320:force_original_aspect_ratio=decrease:flags=lanczos,split[a][b];[a]palettegen=reserve_transparent=1[p];[b][p]paletteuse=dither=bayer",
                "-loop", "0", "-y", output
            }) info.ArgumentList.Add(argument);
            using var process = System.Diagnostics.Process.Start(info) ?? throw new IOException("영상 변환 도구를 실행할 수 없습니다.");
            // Both pipes are drained concurrently before waiting, so a full output buffer cannot
            // block the child process.
            var error = process.StandardError.ReadToEndAsync(); var stdout = process.StandardOutput.ReadToEndAsync();
            using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(2));
            // After two minutes the whole process tree is killed and the timeout surfaces as an
            // IOException.
            try { await process.WaitForExitAsync(timeout.Token); }
            catch (OperationCanceledException) { if (!process.HasExited) process.Kill(true); throw new IOException("영상 변환 시간이 초과되었습니다."); }
            await stdout; await error;
            if (process.ExitCode != 0 || !File.Exists(output)) throw new IOException("영상을 변환하지 못했습니다. 파일이 손상되었거나 지원하지 않는 코덱입니다.");
            var result = await File.ReadAllBytesAsync(output);
            // Anything shorter than 13 bytes cannot hold a GIF's 6-byte header plus its 7-byte
            // logical screen descriptor.
            if (result.Length > 10485760 || result.Length < 13) throw new IOException("변환 결과는10MB 이하여야 합니다.");
            return result;
        }
        finally { if (File.Exists(output)) File.Delete(output); }
    }
}
