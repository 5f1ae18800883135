using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZalleVo;

/// <summary>
/// Builds a member's character: a StackPanel holding a Grid with a clipping Canvas, in which a
/// Viewbox shows the image DefaultCharacter resolves, and the member's name below it.
/// </summary>
public static class Avatar
{
    /// <summary>
    /// The sprite is 100 by 122 per 150 of height; the frame is the sprite, or clipHeight tall,
    /// grown or shrunk by the exposure. An inactive member is drawn in grey.
    /// </summary>
    public static FrameworkElement Make(Member member, string emotion, double height, bool active, bool mine = false,
        bool speaking = false, double clipHeight = double.NaN, double offsetY = 0, double maxImageWidth = double.PositiveInfinity,
        CharacterExposure? exposure = null, double offsetX = 0)
    {
        var edges = (exposure ?? new CharacterExposure()).Clamped();
        var width = 100 * height / 150;
        var spriteHeight = 122 * height / 150;
        var image = new Image { Stretch = Stretch.Uniform };
        try
        {
            var data = Convert.FromBase64String(DefaultCharacter.Resolve(member, emotion, speaking));
            var gif = data.Length >= 3 && data[0] == 'G' && data[1] == 'I' && data[2] == 'F';
            if (gif && DefaultCharacter.Animate(member, emotion, speaking)) GifAnimation.Attach(image, data, active);
            else image.Source = Still(data, active);
        }
        catch (Exception) { }
        var box = new Viewbox { Child = image, Width = width, Height = spriteHeight, Stretch = Stretch.Uniform };
        var canvas = new Canvas
        {
            Width = edges.Width(width),
            Height = edges.Height(double.IsNaN(clipHeight) ? spriteHeight : clipHeight),
            ClipToBounds = true
        };
        Canvas.SetLeft(box, edges.Left + offsetX);
        Canvas.SetTop(box, edges.Top + offsetY);
        canvas.Children.Add(box);
        var name = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, FontSize = mine ? 14 : 12, Foreground = Theme.Ink, TextTrimming = TextTrimming.CharacterEllipsis, Opacity = active ? 1 : .6 };
        var character = member.CharacterName.Length > 0;
        IdentityText(name, character ? member.CharacterName : member.Name, character ? member.Name : "");
        var avatar = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Center, Tag = canvas.Width };
        avatar.Children.Add(new Grid { Children = { canvas } });
        avatar.Children.Add(name);
        SetAvailableWidth(avatar, maxImageWidth);
        return avatar;
    }

    /// <summary>
    /// The name in bold, and the owner's in brackets after it when a character speaks for them.
    /// </summary>
    public static void IdentityText(TextBlock text, string name, string owner)
    {
        text.Inlines.Add(new Run(name) { FontWeight = FontWeights.SemiBold });
        if (owner.Length > 0) text.Inlines.Add(new Run(" [" + owner + "]") { FontWeight = FontWeights.Normal, Foreground = Theme.Muted });
    }

    /// <summary>
    /// Scales an avatar made by Make down so that it fits the width; it is never scaled up.
    /// </summary>
    public static void SetAvailableWidth(FrameworkElement avatar, double available)
    {
        var natural = avatar.Tag is double width ? width : 0;
        var scale = natural > 0 && double.IsFinite(available) && available < natural ? Math.Max(.05, available / natural) : 1;
        var current = avatar.LayoutTransform as ScaleTransform;
        if (Math.Abs((current?.ScaleX ?? 1) - scale) < .001) return;
        avatar.LayoutTransform = scale == 1 ? Transform.Identity : new ScaleTransform(scale, scale);
    }

    /// <summary>
    /// A grey copy of the image that keeps its transparency.
    /// </summary>
    public static BitmapSource Grayscale(BitmapSource source)
    {
        var colour = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
        var stride = colour.PixelWidth * 4;
        var pixels = new byte[stride * colour.PixelHeight];
        colour.CopyPixels(pixels, stride, 0);
        for (var i = 0; i < pixels.Length; i += 4)
            pixels[i] = pixels[i + 1] = pixels[i + 2] = (byte)(.114 * pixels[i] + .587 * pixels[i + 1] + .299 * pixels[i + 2]);
        var grey = BitmapSource.Create(colour.PixelWidth, colour.PixelHeight, source.DpiX, source.DpiY, PixelFormats.Bgra32, null, pixels, stride);
        grey.Freeze();
        return grey;
    }

    static BitmapSource Still(byte[] data, bool active)
    {
        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.StreamSource = new MemoryStream(data);
        bitmap.EndInit();
        bitmap.Freeze();
        return active ? bitmap : Grayscale(bitmap);
    }
}
