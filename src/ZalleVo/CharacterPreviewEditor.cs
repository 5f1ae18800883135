/*
 * Shows a member's base avatar on a canvas so its scale and offset can be edited through three
 * sliders the caller owns. Wheel and drag input on the stage only write to those sliders. Start
 * hooks slider and stage size changes to Refresh, and nothing is drawn until it runs. Refresh lays
 * out the sprite and the exposure frame in content units, fits their union into the stage, and
 * fades the part of the sprite outside the frame.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ZalleVo;

public sealed class CharacterPreviewEditor : Grid {
    readonly Canvas stage;
    readonly Rectangle boundary;
    readonly Slider scale, x, y;
    readonly Member member;
    readonly bool mine;
    readonly double baseHeight, baseClip;
    readonly Func<CharacterExposure> exposure;
    Viewbox? image;
    string? asset;
    Rect initialBounds;
    Point dragStart;
    double dragX, dragY, dragFit;

    public CharacterPreviewEditor(Member member, bool mine, double baseHeight, double baseClip, Slider scale, Slider x, Slider y, Func<CharacterExposure> exposure) {
        (this.member, this.mine, this.baseHeight, this.baseClip, this.scale, this.x, this.y, this.exposure) = (member, mine, baseHeight, baseClip, scale, x, y, exposure);
        initialBounds = Rect.Empty;
        MinWidth = 320;
        MinHeight = 360;
        stage = new Canvas { ClipToBounds = true, Background = Theme.Soft };
        boundary = new Rectangle { Stroke = Theme.Accent, StrokeThickness = 1.5, StrokeDashArray = new DoubleCollection { 4, 3 }, IsHitTestVisible = false };
        stage.Children.Add(boundary);
        Children.Add(stage);
        // The wheel zooms; dragging moves the character in content units.
        stage.MouseWheel += (_, e) => { Zoom(e.Delta); e.Handled = true; };
        // Slider values and FitScale are saved at press, so each move applies the total pointer
        // offset to the starting values with the scale in effect when the drag began, even though
        // Refresh changes FitScale while dragging.
        stage.MouseLeftButtonDown += (_, e) => { dragStart = e.GetPosition(stage); dragX = x.Value; dragY = y.Value; dragFit = FitScale; stage.CaptureMouse(); };
        stage.MouseMove += (_, e) => { if (!stage.IsMouseCaptured) return; var at = e.GetPosition(stage); MoveFrom(dragX, dragY, at.X - dragStart.X, at.Y - dragStart.Y, dragFit); };
        stage.MouseLeftButtonUp += (_, _) => stage.ReleaseMouseCapture();
    }

    /// <summary>
    /// Draws the preview and keeps it in step with its sliders and the stage size.
    /// </summary>
    public void Start() {
        foreach (var slider in new[] { scale, x, y }) slider.ValueChanged += (_, _) => Refresh();
        stage.SizeChanged += (_, _) => Refresh();
        Refresh();
    }

    public Rect ImageBounds { get; private set; }
    public Rect FrameBounds { get; private set; }
    public double FitScale { get; private set; }

    /// <summary>
    /// One wheel notch of 120 changes the scale by 0.1, so a delta of -240 lowers it by 0.2,
    /// clamped to the slider range.
    /// </summary>
    public void Zoom(int delta) =>
        scale.Value = Math.Clamp(scale.Value + delta / 120.0 * 0.1, scale.Minimum, scale.Maximum);

    public void MoveFrom(double startX, double startY, double deltaX, double deltaY, double fit) {
        // Screen pixels become content units by dividing by the fit scale, which is floored at
        // 0.001; with fit 2, a 30 pixel drag moves 15 units.
        x.Value = Math.Clamp(startX + deltaX / Math.Max(.001, fit), x.Minimum, x.Maximum);
        y.Value = Math.Clamp(startY + deltaY / Math.Max(.001, fit), y.Minimum, y.Maximum);
    }

    public void Refresh() {
        var wanted = DefaultCharacter.Resolve(member, "base", false);
        // The avatar is rebuilt only when the resolved asset changes.
        if (image is null || asset != wanted) {
            if (image is not null) stage.Children.Remove(image);
            asset = wanted;
            // Relies on the avatar being a StackPanel holding exactly one Grid with one Canvas and
            // one Viewbox; Single throws if that shape differs.
            var avatar = ((StackPanel)Avatar.Make(member, "base", 150, true, mine))
                .Children.OfType<Grid>().Single().Children.OfType<Canvas>().Single();
            image = avatar.Children.OfType<Viewbox>().Single();
            avatar.Children.Remove(image);
            image.RenderTransform = Transform.Identity;
            image.IsHitTestVisible = false;
            // Inserted at index 0 so the dashed boundary draws above the image.
            stage.Children.Insert(0, image);
        }

        var e = exposure().Clamped();
        // The sprite is 100 by 122 at avatar height 150, scaled to baseHeight and the slider;
        // baseHeight 150 at scale 1 gives 100 by 122.
        var width = 100 * baseHeight * scale.Value / 150;
        var height = 122 * baseHeight * scale.Value / 150;
        var sprite = new Rect(e.Left + x.Value, e.Top + y.Value, width, height);
        var real = new Rect(0, 0, e.Width(width), e.Height(mine ? baseClip : height));
        var content = Rect.Union(sprite, real);
        // The first layout is kept, grown on each side by 20% of its width and 15% of its height,
        // and every later view includes it.
        if (initialBounds.IsEmpty) {
            initialBounds = content;
            initialBounds.Inflate(content.Width * .2, content.Height * .15);
        }
        content.Union(initialBounds);
        var available = Math.Max(1, stage.ActualWidth - 24);
        var availableHeight = Math.Max(1, stage.ActualHeight - 24);
        // A 12 pixel margin on each side; the smaller ratio wins, so a 424 by 384 stage with 200
        // by 120 content gives min(400/200, 360/120) = 2.
        FitScale = Math.Min(available / Math.Max(1, content.Width), availableHeight / Math.Max(1, content.Height));
        // Centres the scaled content in the stage.
        var origin = new Point(
            (stage.ActualWidth - content.Width * FitScale) / 2 - content.Left * FitScale,
            (stage.ActualHeight - content.Height * FitScale) / 2 - content.Top * FitScale);
        Rect ScreenRect(Rect rect) =>
            new(origin.X + rect.X * FitScale, origin.Y + rect.Y * FitScale,
                rect.Width * FitScale, rect.Height * FitScale);
        ImageBounds = ScreenRect(sprite);
        FrameBounds = ScreenRect(real);
        image.Width = ImageBounds.Width;
        image.Height = ImageBounds.Height;
        Canvas.SetLeft(image, ImageBounds.Left);
        Canvas.SetTop(image, ImageBounds.Top);
        // The mask is drawn in unscaled sprite units: the whole sprite at alpha 55, then white
        // where it overlaps the frame, so only the framed part shows fully.
        var mask = new DrawingGroup();
        mask.Children.Add(new GeometryDrawing(
            new SolidColorBrush(Color.FromArgb(55, 255, 255, 255)), null,
            new RectangleGeometry(new Rect(0, 0, width, height))));
        var clipped = Rect.Intersect(sprite, real);
        // Skipped when sprite and frame do not overlap.
        if (!clipped.IsEmpty && clipped.Width > 0 && clipped.Height > 0)
            mask.Children.Add(new GeometryDrawing(
                Brushes.White, null,
                new RectangleGeometry(new Rect(clipped.X - sprite.X, clipped.Y - sprite.Y,
                    clipped.Width, clipped.Height))));
        image.OpacityMask = new DrawingBrush(mask) {
            ViewboxUnits = BrushMappingMode.Absolute,
            Viewbox = new Rect(0, 0, width, height),
            Stretch = Stretch.Fill
        };
        boundary.Width = Math.Max(1, FrameBounds.Width);
        boundary.Height = Math.Max(1, FrameBounds.Height);
        Canvas.SetLeft(boundary, FrameBounds.Left);
        Canvas.SetTop(boundary, FrameBounds.Top);
    }
}
