/*
 * Decodes GIF bytes into pre-scaled, frozen frame bitmaps and plays them on a WPF Image by
 * compositing each frame onto a full-size canvas. Attach creates a Player. The Player's Start
 * measures the on-screen size of the image, caps the scale at 1, and asks Prepare for a sequence
 * at that size. Prepare shares one decoding task per key through a lock-guarded cache, and evicts
 * completed entries once their total exceeds 96 MiB. Show draws the current step, keeps the
 * background for the next frame according to the disposal code, and re-arms the timer with the
 * step's delay. A generation counter, bumped by Stop, discards results from Start calls that were
 * overtaken.
 */
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ZalleVo;

/// <summary>GIF의 원본 비율을 유지하고 프레임별 원본을 합성한다. 재생 목록은 표시 크기 기준 캐시에 공유한다.</summary>
internal static class GifAnimation
{
    /// <summary>
    /// Rect is the frame's position and size on the scaled canvas, Delay is in milliseconds, and
    /// Disposal is the raw GIF disposal code.
    /// </summary>
    internal sealed record Step(BitmapSource Bitmap, Rect Rect, int Delay, int Disposal);
    /// <summary>
    /// Bytes is the summed length of every step's pixel buffer, used only for cache eviction.
    /// </summary>
    internal sealed record Sequence(int Width, int Height, Step[] Steps, long Bytes);
    /// <summary>
    /// The record compares the byte array by reference, so identical content in a different array
    /// decodes again.
    /// </summary>
    private sealed record Key(byte[] Bytes, int Width, int Height);
    internal static Task<Sequence> Prepare(byte[] bytes, int targetWidth, int targetHeight)
    {
        var key = new Key(bytes, targetWidth, targetHeight);
        lock (cacheGate)
        {
            // A hit returns the task even while it is still running, so concurrent callers share
            // one decode.
            if (cache.TryGetValue(key, out var cached)) return cached;
            var pending = Task.Run(() => Decode(bytes, targetWidth, targetHeight));
            cache[key] = pending;
            // 큰 GIF가 쌓이면 오래된 요청부터 비운다. 진행 중인 항목은 유지해 디코딩 중복을 막는다.
            pending.ContinueWith(_ =>
            {
                lock (cacheGate)
                {
                    // A faulted task is removed so a later call can retry, but callers already
                    // holding it still observe the fault.
                    if (pending.IsFaulted) { cache.Remove(key); return; }
                    var total = cache.Values.Where(t => t.IsCompletedSuccessfully).Sum(t => t.Result.Bytes);
                    // The loop walks a snapshot of the keys so entries can be removed during it.
                    // For example, completed entries of 50, 40 and 30 MiB total 120 MiB, so the
                    // first one other than the new one is removed, leaving 70 MiB, and the loop
                    // returns.
                    foreach (var oldest in cache.Keys.ToArray())
                    {
                        if (total <= 96L * 1024 * 1024) return;
                        // The entry that just finished is never evicted here, and running or
                        // faulted entries are skipped.
                        if (oldest == key || !cache[oldest].IsCompletedSuccessfully) continue;
                        total -= cache[oldest].Result.Bytes;
                        cache.Remove(oldest);
                    }
                }
            }, TaskScheduler.Default);
            return pending;
        }
    }
    private static Sequence Decode(byte[] bytes, int width, int height)
    {
        using var stream = new MemoryStream(bytes);
        var decoder = new GifBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
        // The thrown exception faults the task, and the continuation in Prepare then drops it from
        // the cache.
        if (decoder.Frames.Count < 1 || decoder.Frames.Count > ImageUploadLimits.MaxFrames) throw new InvalidDataException("GIF 프레임이 너무 많습니다.");
        // The GIF header stores the logical screen width and height as 16-bit values at offsets 6
        // and 8.
        var logicalWidth = BitConverter.ToUInt16(bytes, 6);
        var logicalHeight = BitConverter.ToUInt16(bytes, 8);
        var frameScaleX = (double)width / logicalWidth;
        var frameScaleY = (double)height / logicalHeight;
        long logicalPixels = 0, output = 0;
        var steps = new List<Step>();
        foreach (var frame in decoder.Frames)
        {
            // The sum runs across all frames, so the limit applies to the pixel total of the whole
            // GIF, not to each frame.
            logicalPixels += (long)frame.PixelWidth * frame.PixelHeight;
            if (logicalPixels > ImageUploadLimits.MaxDecodedFramePixels) throw new InvalidDataException("GIF 프레임이 너무 큽니다.");
            var metadata = frame.Metadata as BitmapMetadata;
            int Query(string path, int fallback = 0)
            {
                // Missing metadata, a missing key, or an unconvertible value all yield the
                // fallback.
                try { return Convert.ToInt32(metadata?.GetQuery(path) ?? fallback); }
                catch { return fallback; }
            }
            var x = (int)Math.Round(Query("/imgdesc/Left") * frameScaleX);
            var y = (int)Math.Round(Query("/imgdesc/Top") * frameScaleY);
            // Right and bottom are rounded from the unscaled edges, so adjacent frames meet
            // without gaps. For example, Left 3, width 5 and scale 0.5 give x = 2 and right = 4,
            // which is a width of 2.
            var right = (int)Math.Round((Query("/imgdesc/Left") + frame.PixelWidth) * frameScaleX);
            var bottom = (int)Math.Round((Query("/imgdesc/Top") + frame.PixelHeight) * frameScaleY);
            // The minimum of 1 keeps a frame that rounds to zero size drawable.
            var targetWidth = Math.Max(1, right - x);
            var targetHeight = Math.Max(1, bottom - y);
            BitmapSource scaled = frame;
            if (targetWidth != frame.PixelWidth || targetHeight != frame.PixelHeight)
            {
                var scale = new ScaleTransform((double)targetWidth / frame.PixelWidth, (double)targetHeight / frame.PixelHeight);
                scaled = new TransformedBitmap(frame, scale);
            }
            // Pbgra32 is 4 bytes per pixel, which matches the stride computed next.
            var converted = new FormatConvertedBitmap(scaled, PixelFormats.Pbgra32, null, 0);
            var stride = converted.PixelWidth * 4;
            var pixels = new byte[stride * converted.PixelHeight];
            converted.CopyPixels(pixels, stride, 0);
            // 최대 256색의 작은 프레임이라 CPU에서 확실하게 준비한다.
            var sourceBitmap = BitmapSource.Create(converted.PixelWidth, converted.PixelHeight, 96, 96, PixelFormats.Pbgra32, null, pixels, stride);
            sourceBitmap.Freeze();
            output += pixels.Length;
            // The GIF delay is in hundredths of a second. A missing delay defaults to 10, which is
            // 100 ms, and any result below 20 ms, including 0, becomes 20 ms. A missing disposal
            // becomes 0.
            steps.Add(new(sourceBitmap, new(x, y, targetWidth, targetHeight), Math.Max(20, Query("/grctlext/Delay", 10) * 10), Query("/grctlext/Disposal")));
        }
        // The sequence carries the requested target size, not the logical GIF size.
        return new(width, height, steps.ToArray(), output);
    }
    /// <summary>이미지 컨트롤이 화면에 들어올 때만 재생해 보이지 않는 이미지의 타이머를 피한다.</summary>
    public static void Attach(Image image, byte[] bytes, bool color)
    {
        // The constructor throws for out-of-range header dimensions before any handler is
        // attached.
        var player = new Player(image, bytes, color);
        image.Loaded += (_, _) => player.Start();
        image.Unloaded += (_, _) => player.Stop();
        // Loaded does not fire for an image that is already loaded, so playback is started
        // directly.
        if (image.IsLoaded) player.Start();
    }
    private static readonly Dictionary<Key, Task<Sequence>> cache = new();
    private static readonly object cacheGate = new();
    private sealed class Player
    {
        private readonly Image image;
        private readonly byte[] bytes;
        private readonly bool color;
        private readonly int originalWidth;
        private readonly int originalHeight;
        private readonly DispatcherTimer timer;
        private Sequence? sequence;
        private BitmapSource? previous;
        /// <summary>
        /// index is the step being shown, and generation identifies the latest Start or Stop.
        /// </summary>
        private int index, generation;

        public Player(Image image, byte[] bytes, bool color)
        {
            this.image = image;
            this.bytes = bytes;
            this.color = color;
            originalWidth = BitConverter.ToUInt16(bytes, 6);
            originalHeight = BitConverter.ToUInt16(bytes, 8);
            // 해상도만으로 디코딩 비용과 픽셀 크기를 제한한다. 화면에서 작아도 원본은 선명해야 한다.
            if (originalWidth < 1 || originalHeight < 1 || originalWidth > ImageUploadLimits.MaxDimension || originalHeight > ImageUploadLimits.MaxDimension) throw new InvalidDataException("GIF 해상도가 너무 큽니다.");
            // The timer ticks on the image's dispatcher, so Show runs on the UI thread.
            timer = new(DispatcherPriority.Background, image.Dispatcher);
            timer.Tick += (_, _) =>
            {
                if (sequence is null) return;
                index = (index + 1) % sequence.Steps.Length;
                // When the loop wraps to the first step, the canvas restarts empty.
                if (index == 0) previous = null;
                Show();
            };
        }

        public async void Start()
        {
            // Stop increments generation, so the value captured next belongs to this call only.
            Stop();
            var started = generation;
            try
            {
                // 논리 해상도별 캐시라 가시화 경계에서 디코딩 작업이 중복되지 않는다.
                var root = PresentationSource.FromVisual(image)?.RootVisual;
                // Outside a presentation source, Width and Height may be NaN. The scale is then
                // not finite and falls back to 1.
                var bounds = root is null
                    ? new Rect(0, 0, image.Width, image.Height)
                    : image.TransformToAncestor(root).TransformBounds(new Rect(image.RenderSize));
                var dpi = VisualTreeHelper.GetDpi(image);
                // The smaller ratio preserves the aspect ratio. For example, a 400x200 GIF in
                // 200x200 bounds at DPI scale 1 gives min(0.5, 1) = 0.5, which requests 200x100.
                var scale = Math.Min(bounds.Width * dpi.DpiScaleX / originalWidth,
                    bounds.Height * dpi.DpiScaleY / originalHeight);
                if (!double.IsFinite(scale) || scale <= 0) scale = 1;
                // 보이는 GIF는 원본을 유지하고, 창을 작게 만들 때만 축소해 픽셀 비용을 낮춘다.
                scale = Math.Min(1, scale);
                var prepared = await Prepare(bytes, Math.Max(1, (int)Math.Ceiling(originalWidth * scale)),
                    Math.Max(1, (int)Math.Ceiling(originalHeight * scale)));
                // The result is dropped if Stop or another Start ran during the await, or if the
                // image was unloaded.
                if (started != generation || !image.IsLoaded) return;
                sequence = prepared;
                index = 0;
                Show();
            }
            // 손상된 GIF 하나가 섹션 전환 전체를 막지 않도록 정지 이미지로 되돌린다.
            catch (Exception ex)
            {
                // Start is async void, so an exception that escaped would surface on the
                // dispatcher instead of being contained here.
                Stop();
                Trace.TraceWarning("GIF playback failed: " + ex.Message);
            }
        }
        public void Stop()
        {
            generation++;
            timer.Stop();
            previous = null;
            sequence = null;
        }
        private void Show()
        {
            try
            {
                if (sequence is null) return;
                var step = sequence.Steps[index];
                var source = previous;
                var width = sequence.Width;
                var height = sequence.Height;
                BitmapSource frame;
                // 이전 프레임이 없고 현재 프레임이 GIF를 모두 덮으면 중간 버퍼를 만들지 않는다.
                if (source is null && step.Rect == new Rect(0, 0, width, height))
                {
                    frame = step.Bitmap;
                }
                else
                {
                    // 전체 GIF 캔버스에 이전 프레임을 유지한다.
                    var drawing = new DrawingVisual();
                    using (var context = drawing.RenderOpen())
                    {
                        // The retained canvas is stretched to the full size first, and the step is
                        // drawn over it.
                        if (source is not null) context.DrawImage(source, new Rect(0, 0, width, height));
                        context.DrawImage(step.Bitmap, step.Rect);
                    }
                    var target = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                    target.Render(drawing);
                    target.Freeze();
                    frame = target;
                }
                // When color is false, the composited frame is passed through Avatar.Grayscale
                // before display.
                image.Source = color ? frame : Avatar.Grayscale(frame);
                // 처분 방식에 따라 다음 프레임의 배경을 결정한다(표시와 별도로 유지).
                if (step.Disposal == 2)
                    previous = step.Rect == new Rect(0, 0, width, height) ? null : ClearedCanvas(width, height, step.Rect, frame);
                else previous = step.Disposal == 3 ? source : frame;
                // Each step sets its own interval before the timer restarts.
                timer.Interval = TimeSpan.FromMilliseconds(step.Delay);
                timer.Start();
            }
            catch (Exception ex)
            {
                Stop();
                Trace.TraceWarning("GIF playback failed: " + ex.Message);
            }
        }

        private static BitmapSource ClearedCanvas(int width, int height, Rect rect, BitmapSource source)
        {
            // GIF 프레임 사각형 밖의 이전 캔버스는 유지하고 해당 사각형만 투명하게 만든다.
            var drawing = new DrawingVisual();
            using (var context = drawing.RenderOpen())
            {
                // The clip excludes the frame rectangle, so only the area outside it is copied,
                // leaving that rectangle transparent.
                context.PushClip(new CombinedGeometry(GeometryCombineMode.Exclude,
                    new RectangleGeometry(new Rect(0, 0, width, height)), new RectangleGeometry(rect)));
                context.DrawImage(source, new Rect(0, 0, width, height));
                context.Pop();
            }
            var target = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            target.Render(drawing);
            target.Freeze();
            return target;
        }
    }
}
