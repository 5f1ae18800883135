/*
 * Decodes uploaded image bytes with WPF's BitmapDecoder and rejects any image whose frame count,
 * canvas size, per-frame size, summed frame pixels or GIF frame placement breaks the public
 * limits, throwing InvalidDataException with one shared message. GIFs take their canvas size from
 * the logical screen header, other formats from the first frame. On success it returns the canvas
 * size, frame count and pixel total.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace ZalleVo;

public static class ImageUploadLimits
{
    public const int MaxDimension = 2048;
    public const int MaxFrames = 200;
    public const long MaxDecodedFramePixels = 30_000_000;
    private const string LimitMessage = "최대2048×2048, GIF200프레임 / 실제 프레임 픽셀 합계3000만 이하로 선택하세요.";

    public static ImageUploadInfo Validate(byte[] bytes)
    {
        using var source = new MemoryStream(bytes);
        var decoder = BitmapDecoder.Create(source, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
        if (decoder.Frames.Count == 0 || decoder.Frames.Count > MaxFrames)
            throw new InvalidDataException(LimitMessage);

        // A GIF header is 6 signature bytes plus a 7-byte logical screen descriptor, so 13 bytes
        // guarantee the width and height fields at offsets 6 and 8 exist.
        bool gif = bytes.Length >= 13 && bytes[0] == 'G' && bytes[1] == 'I' && bytes[2] == 'F';
        var width = gif ? BitConverter.ToUInt16(bytes, 6) : decoder.Frames[0].PixelWidth;
        var height = gif ? BitConverter.ToUInt16(bytes, 8) : decoder.Frames[0].PixelHeight;
        if (width < 1 || height < 1
            || width > MaxDimension || height > MaxDimension)
            throw new InvalidDataException(LimitMessage);

        // GIF frames can be smaller than the logical screen, so check every
        // frame instead of trusting the first frame as the canvas size.
        long pixels = 0;
        foreach (var frame in decoder.Frames)
        {
            if (frame.PixelWidth < 1 || frame.PixelHeight < 1
                || frame.PixelWidth > MaxDimension || frame.PixelHeight > MaxDimension)
                throw new InvalidDataException(LimitMessage);
            pixels += (long)frame.PixelWidth * frame.PixelHeight;
            // The check runs after each frame, so the loop stops early: seven 2048×2048 frames
            // total 29,360,128 pixels and pass, while an eighth brings the total to 33,554,432 and
            // is rejected.
            if (pixels > MaxDecodedFramePixels)
                throw new InvalidDataException(LimitMessage);
            if (gif)
            {
                var metadata = frame.Metadata as BitmapMetadata;
                int Offset(string name)
                {
                    // Missing metadata or a missing query gives 0, while a value that cannot be
                    // converted gives -1, so the check below rejects that frame.
                    try { return Convert.ToInt32(metadata?.GetQuery(name) ?? 0); }
                    catch { return -1; }
                }
                var left = Offset("/imgdesc/Left");
                var top = Offset("/imgdesc/Top");
                if (left < 0 || top < 0
                    || (long)left + frame.PixelWidth > width
                    || (long)top + frame.PixelHeight > height)
                    throw new InvalidDataException(LimitMessage);
            }
        }

        return new ImageUploadInfo(width, height, decoder.Frames.Count, pixels);
    }
}
