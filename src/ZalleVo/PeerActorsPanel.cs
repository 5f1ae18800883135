/*
 * Picks the room members worth showing and lays them out as a row of animated slots.
 * PeerActivity.Select filters and orders members by recent activity. PeerActorsPanel.Sync turns an
 * ordered list of entries into PeerActorSlot children keyed by id: new ids grow in, missing ids
 * fade and collapse, and a changed Signature swaps the content in place. The panel's layout splits
 * its width in proportion to each slot's Weight, so animating Weight between 0 and 1 smoothly
 * opens or closes a slot's space. CharacterActor caps an avatar's and its bubble's width to
 * whatever its slot offers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ZalleVo;

/// <summary>
/// Pairs a member with their latest matching message and the later of the two activity times.
/// </summary>
public sealed record PeerActivity(Member Member, Message? Last, DateTimeOffset At) {
    /// <summary>Represents the participants recently active in the room on the desktop as character actors, ordered by their latest activity.</summary>
    public static List<PeerActivity> Select(Room room, string own, DateTimeOffset now) => [.. room.Members.Where(m => m.Id != own).DistinctBy(m => m.Id).Select(m => {
        // A message counts if it has no CharacterId or matches the member's current one. The last
        // such message in list order is taken.
        var last = room.Messages.LastOrDefault(x => x.UserId == m.Id && (x.CharacterId.Length == 0 || x.CharacterId == m.CharacterId));
        // At is the later of LastActivity and the message time, or MinValue when neither exists. A
        // member is kept if typing, active under 60 s ago, or with a message under 5 min old. The
        // five newest by At are kept, then reordered oldest first so the newest ends up last. Ties
        // are broken by ordinal id.
        return new PeerActivity(m, last, m.LastActivity > (last?.At ?? DateTimeOffset.MinValue) ? m.LastActivity : last?.At ?? DateTimeOffset.MinValue);
    }).Where(x => x.Member.Typing || (now - x.Member.LastActivity).TotalSeconds < 60 || x.Last != null && (now - x.Last.At).TotalMinutes < 5).OrderByDescending(x => x.At).ThenBy(x => x.Member.Id, StringComparer.Ordinal).Take(5).OrderBy(x => x.At).ThenBy(x => x.Member.Id, StringComparer.Ordinal)];
}

/// <summary>
/// Id keys the slot, a changed Signature rebuilds its content with Create, and a newer Activity can
/// move it to a fresh slot.
/// </summary>
public sealed record PeerActorEntry(string Id, string Signature, DateTimeOffset Activity, Func<FrameworkElement> Create);

/// <summary>Hosts one participant's actor and animates its width and opacity as the participant joins or leaves.</summary>
public sealed class PeerActorSlot : Decorator {
    /// <summary>
    /// Scales the slot's width and trailing gap, with 1 meaning full and 0 meaning none. It affects
    /// measure and arrange, so every animation tick relays out the row.
    /// </summary>
    public static readonly DependencyProperty WeightProperty = DependencyProperty.Register(nameof(Weight), typeof(double), typeof(PeerActorSlot), new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
    /// <summary>
    /// Cached in measure for arrange. fullHeight is left unchanged when the child is cleared, so a
    /// collapsing slot keeps its height until Weight reaches 0.
    /// </summary>
    private double fullWidth, fullHeight;
    public double Weight { get => (double)GetValue(WeightProperty); set => SetValue(WeightProperty, value); }
    public string Id { get; set; } = "";
    public string Signature { get; set; } = "";
    public DateTimeOffset Activity { get; set; }
    public bool Retiring { get; set; }
    /// <summary>
    /// The child's unconstrained width. It is kept after Child is cleared, so an empty collapsing
    /// slot still starts from that width.
    /// </summary>
    public double NaturalWidth { get; private set; }
    public PeerActorSlot() {
        ClipToBounds = true;
        Loaded += (_, _) => {
            // Grow has already started an opacity animation, so this only fades in slots that
            // appear without one.
            if (!Retiring && !HasAnimatedProperties) FadeIn();
        };
    }
    public void FadeIn() => BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromSeconds(1.5)) { FillBehavior = FillBehavior.HoldEnd });
    /// <summary>
    /// The local value 1 remains once the animation is removed.
    /// </summary>
    public void Grow() {
        Weight = 1;
        BeginAnimation(WeightProperty, new DoubleAnimation(0, 1, TimeSpan.FromSeconds(.45)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }, FillBehavior = FillBehavior.HoldEnd });
        FadeIn();
    }
    /// <summary>
    /// Runs in two phases. With fade, the opacity goes to 0 over 1.5 s and the method then
    /// re-enters without fade. The collapse phase drops the child and clears Id, so Sync no longer
    /// finds this slot by id. It then shrinks Weight from its current value to 0 and calls
    /// complete.
    /// </summary>
    public void Retire(bool fade, Action complete) {
        Retiring = true;
        var width = Weight;
        var opacity = Opacity;
        if (fade) {
            var opacityOut = new DoubleAnimation(opacity, 0, TimeSpan.FromSeconds(1.5)) { FillBehavior = FillBehavior.Stop };
            opacityOut.Completed += (_, _) => Retire(false, complete);
            BeginAnimation(OpacityProperty, opacityOut);
            // The fade uses FillBehavior.Stop, so this local 0 keeps the slot invisible after it
            // ends.
            Opacity = 0;
            return;
        }
        Child = null;
        Id = "";
        // Clears any held fade-in so the local Opacity of 0 applies.
        BeginAnimation(OpacityProperty, (DoubleAnimationBase?)null);
        Opacity = 0;
        DoubleAnimation collapse = new(width, 0, TimeSpan.FromSeconds(.45)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }, FillBehavior = FillBehavior.Stop };
        collapse.Completed += (_, _) => complete();
        Weight = 0;
        BeginAnimation(WeightProperty, collapse);
    }
    public void Stop() {
        BeginAnimation(WeightProperty, null);
        BeginAnimation(OpacityProperty, null);
        Child = null;
    }
    /// <summary>
    /// Measures twice: first unbounded to learn the natural width, then capped at the offered
    /// width. Natural 200, available 150 and Weight 0.5 give a reported width of 75.
    /// </summary>
    protected override Size MeasureOverride(Size available) {
        if (Child != null) {
            Child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            NaturalWidth = Child.DesiredSize.Width;
            Child.Measure(new Size(Math.Min(available.Width, NaturalWidth), double.PositiveInfinity));
            fullWidth = Child.DesiredSize.Width;
            fullHeight = Child.DesiredSize.Height;
        } else {
            fullWidth = Math.Min(available.Width, NaturalWidth);
        }
        return new Size(fullWidth * Weight, Weight > 0 ? fullHeight : 0);
    }
    protected override Size ArrangeOverride(Size size) {
        // The child keeps its full size, centred and bottom-aligned. A narrower slot gets a
        // negative x and clips both sides, so with width 75 and full 150, x is −37.5.
        Child?.Arrange(new Rect((size.Width - fullWidth) / 2, Math.Max(0, size.Height - fullHeight), fullWidth, fullHeight));
        return size;
    }
}

/// <summary>Keeps one slot per listed participant in entry order and retires the slots of participants no longer listed.</summary>
public sealed class PeerActorsPanel : Panel {
    private const double Gap = 8;
    /// <summary>
    /// Maps ids to the current, non-retiring slots. Retiring slots stay in Children but not in this
    /// map.
    /// </summary>
    private readonly Dictionary<string, PeerActorSlot> active = [];
    private string? room;
    public void Sync(string roomId, IReadOnlyList<PeerActorEntry> entries) {
        // A room change drops every slot at once with no animation.
        if (room != roomId) {
            foreach (var child in InternalChildren.OfType<PeerActorSlot>()) child.Stop();
            Children.Clear();
            active.Clear();
            room = roomId;
        }
        // Before loading, slots are added and removed without animation.
        var animate = IsLoaded;
        var wanted = entries.Select(e => e.Id).ToHashSet();
        foreach (var slot in active.Values.Where(s => !wanted.Contains(s.Id)).ToArray()) {
            active.Remove(slot.Id);
            Remove(slot, fade: true, animate: animate);
        }
        foreach (var entry in entries) {
            active.TryGetValue(entry.Id, out var slot);
            var last = ActiveOrder.LastOrDefault();
            // A peer with newer activity that is not already the last visible slot retires its old
            // slot without fade. A new slot is then made at its listed position.
            if (slot != null && entry.Activity > slot.Activity && last != entry.Id) {
                active.Remove(entry.Id);
                Remove(slot, animate: animate);
                slot = null;
            }
            if (slot == null) {
                // Drops copies of this id still in the fade phase so they are not shown beside the
                // new slot.
                foreach (var old in InternalChildren.OfType<PeerActorSlot>().Where(s => s.Retiring && s.Id == entry.Id).ToArray()) Remove(old, animate: animate);
                slot = new PeerActorSlot { Id = entry.Id, Signature = entry.Signature, Activity = entry.Activity, Child = entry.Create() };
                active[entry.Id] = slot;
                // Inserts before the first later entry that already has a slot. For entries A, B,
                // C where only C has one, A goes before C; otherwise the slot is appended.
                var next = entries.SkipWhile(e => e.Id != entry.Id).Skip(1).Select(e => active.GetValueOrDefault(e.Id)).FirstOrDefault(s => s != null);
                if (next != null) Children.Insert(Children.IndexOf(next), slot);
                else Children.Add(slot);
                if (animate) slot.Grow();
            } else {
                // Content is replaced instantly, without grow or fade.
                if (slot.Signature != entry.Signature) {
                    slot.Child = entry.Create();
                    slot.Signature = entry.Signature;
                }
                slot.Activity = entry.Activity;
            }
        }
        InvalidateMeasure();
    }
    /// <summary>
    /// Without animation the slot leaves at once. Otherwise it is removed, and the row remeasured,
    /// after Retire finishes.
    /// </summary>
    private void Remove(PeerActorSlot slot, bool fade = false, bool animate = true) {
        if (!animate) {
            slot.Stop();
            Children.Remove(slot);
            return;
        }
        slot.Retire(fade, () => {
            slot.Stop();
            Children.Remove(slot);
            InvalidateMeasure();
        });
    }
    /// <summary>Ids of the slots that are not retiring, in display order.</summary>
    public IReadOnlyList<string> ActiveOrder => [.. InternalChildren.OfType<PeerActorSlot>().Where(s => !s.Retiring).Select(s => s.Id)];
    protected override Size MeasureOverride(Size available) {
        var children = InternalChildren.OfType<PeerActorSlot>().ToArray();
        if (children.Length == 0) return default;
        // An unbounded width falls back to 600.
        var width = double.IsFinite(available.Width) ? available.Width : 600;
        var totalWeight = children.Sum(s => s.Weight);
        // Each gap is weighted by the slot before it; the last slot has no gap.
        var gaps = Gap * children.Take(children.Length - 1).Sum(s => s.Weight);
        // Weights 1, 1 and 0.5 in width 600 give gaps of 16 and a unit of 584/2.5 = 233.6. Each
        // slot then reports at most unit × Weight.
        var unit = Math.Max(0, (width - gaps) / Math.Max(1, totalWeight));
        double natural = 0, height = 0;
        foreach (var child in children) {
            child.Measure(new Size(unit, double.PositiveInfinity));
            natural += child.DesiredSize.Width;
            height = Math.Max(height, child.DesiredSize.Height);
        }
        return new Size(Math.Min(width, natural + gaps), height);
    }
    protected override Size ArrangeOverride(Size size) {
        double x = 0;
        foreach (var child in InternalChildren.OfType<PeerActorSlot>()) {
            var desired = child.DesiredSize;
            child.Arrange(new Rect(x, Math.Max(0, size.Height - desired.Height), desired.Width, desired.Height));
            // Bottom-aligns each slot, and gaps shrink along with collapsing slots.
            x += desired.Width + Gap * child.Weight;
        }
        return size;
    }
}

/// <summary>Passes the available width to the avatar and fits the speech bubble within it before measuring.</summary>
public sealed class CharacterActor : Grid {
    public required FrameworkElement Avatar { get; init; }
    public SpeechBubble? Bubble { get; set; }
    public double BubbleWidth { get; set; }
    protected override Size MeasureOverride(Size available) {
        // Qualified because the Avatar property hides the type name.
        ZalleVo.Avatar.SetAvailableWidth(Avatar, available.Width);
        // BubbleWidth 240 with available width 200 and margins 10 + 10 gives 180; the result never
        // goes below 0.
        if (Bubble != null) Bubble.Width = Math.Min(BubbleWidth, Math.Max(0, available.Width - Bubble.Margin.Left - Bubble.Margin.Right));
        return base.MeasureOverride(available);
    }
}
