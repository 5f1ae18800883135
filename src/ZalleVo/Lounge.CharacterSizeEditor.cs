/*
 * Helpers for editing a character's on-screen size. SliderCaption writes a slider's value into its
 * caption. CharacterSizeEditor holds an editor window's sliders, mirrors their values as text,
 * refreshes the preview, and on apply writes the result into the owner's display settings.
 */
using System;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Microsoft.Win32;
namespace ZalleVo;

public partial class Lounge {
    sealed class SliderCaption { public TextBlock caption = null!; public string label = null!; public Slider slider = null!; public string tag = null!;
        /// <summary>
        /// Tags ending in "scale" show two decimals (2.5 → "2.50"); other tags round to whole
        /// numbers.
        /// </summary>
        internal void Update() => caption.Text = label + " · " + slider.Value.ToString(tag.EndsWith("scale") ? "F2" : "F0");
        internal void OnValueChanged(object c, RoutedPropertyChangedEventArgs<double> e) => Update(); }
    sealed class CharacterSizeEditor { public Slider top = null!, bottom = null!, left = null!, right = null!;
        public TextBlock values = null!; public Slider scale = null!, offsetX = null!, offset = null!; public CharacterPreviewEditor preview = null!;
        public Lounge owner = null!; public Member member = null!; public Window window = null!; public CharacterDisplay original = null!;
        public RoutedPropertyChangedEventHandler<double> valueChanged = null!;
        internal CharacterExposure Exposure() => new(top.Value, bottom.Value, left.Value, right.Value);
        internal void ShowValues() { values.Text = $"{scale.Value:F2}배 · 좌우 {offsetX.Value:F0} / 상하 {offset.Value:F0}px\n"
                + $"위 {top.Value:F0} / 아래 {bottom.Value:F0} / 왼쪽 {left.Value:F0} / 오른쪽 {right.Value:F0}px";
            preview.Refresh(); }
        internal void OnSliderChanged(object c, RoutedPropertyChangedEventArgs<double> e) => ShowValues();
        internal async void OnReload(object c, RoutedEventArgs e) {
            // The window may have closed while the preview loaded, so the values are shown again
            // only if it is still visible.
            await owner.LoadPreview(member); if (window.IsVisible) ShowValues(); }
        /// <summary>
        /// Scale 2 is the reset value, the same factor that gives the 696 width in OnApply.
        /// </summary>
        internal void OnReset(object c, RoutedEventArgs e) { scale.Value = 2; offsetX.Value = offset.Value = 0; top.Value = bottom.Value = left.Value = right.Value = 0; }
        /// <summary>
        /// The first argument is 348 times scale, so scale 2 gives 696; clip height is taken from
        /// the original display, not from a slider.
        /// </summary>
        internal void OnApply(object c, RoutedEventArgs e) { owner.display.CharacterSizes[owner.CharacterSizeKey(member)] = new CharacterDisplay(348 * scale.Value, original.ClipHeight, offset.Value, Exposure(), offsetX.Value); owner.ApplyDisplay(window); }
        internal void OnClose(object c, RoutedEventArgs e) => window.Close(); }
}
