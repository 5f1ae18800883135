/*
 * Builds the Lounge window's display dialogs, chooses an emotion from the dropdown or the typed
 * text, and manages the borderless chat log window. The dialogs are a peer-character dialog with a
 * live preview, a log-height dialog and an emotion-hotkey dialog. Settings are read from and
 * written back to `display`. Re-rendering is triggered by clearing `lastRender` and calling
 * `Render`. `CreateLogWindow` moves `chatPanel` into the log window and wires its resize handles
 * and its link to the main window. `ShowLogWindow` places the log window on first use.
 * `RememberLogBounds` turns the current position back into offsets from the main window.
 * `logOwnerLeft`/`logOwnerTop` hold the main window's last position so its moves can be replayed
 * on the log window.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using System.Runtime.InteropServices;

namespace ZalleVo;

public partial class Lounge : Window
{
    /// <summary>
    /// Builds the dialog without showing it. Sliders start from the stored peer values, and only
    /// the Save button writes them back to `display`, so Cancel or closing the window leaves the
    /// settings as they were.
    /// </summary>
    private Window CreatePeerDisplayOptionsWindow()
    {
        var window = DisplayWindow("타 유저 캐릭터 · 표시 옵션", out var panel, out var buttons);
        panel.Children.Add(new TextBlock { Text = "타 유저 캐릭터", FontSize = 18, FontWeight = FontWeights.Bold });
        panel.Children.Add(new TextBlock
        {
            Text = "다른 유저의 캐릭터에 공통으로 적용합니다. 내 캐릭터와 같은 조절 범위를 사용합니다.",
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 8, 0, 0)
        });
        var scale = CharacterSlider(panel, "캐릭터 배율 (0.5~10배)", DisplaySettings.MinCharacterScale, DisplaySettings.MaxCharacterScale,
            display.RoomScale, "display-peer-scale");
        var offset = CharacterSlider(panel, "캐릭터 상하 위치 (-300~300px)", DisplaySettings.MinCharacterOffset, DisplaySettings.MaxCharacterOffset,
            display.PeerOffsetY, "display-peer-offset");
        var offsetX = CharacterSlider(panel, "캐릭터 좌우 위치 (-300~300px)", DisplaySettings.MinCharacterOffset, DisplaySettings.MaxCharacterOffset,
            display.PeerOffsetX, "display-peer-offset-x");
        panel.Children.Add(new TextBlock
        {
            Text = "음수는 위, 양수는 아래입니다. 이름과 말풍선의 위치는 유지합니다.",
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 8, 0, 0)
        });
        panel.Children.Add(new TextBlock
        {
            Text = "노출 영역 · 사방 경계 조절 (px)",
            FontWeight = FontWeights.Bold,
            Margin = new Thickness(0, 14, 0, 0)
        });
        panel.Children.Add(new TextBlock
        {
            Text = "0은 현재 영역, +는 해당 방향으로 확장, −는 축소입니다.",
            TextWrapping = TextWrapping.Wrap,
            Foreground = Theme.Muted
        });
        // A missing `PeerExposure` counts as zero on all four edges, and the value passes through
        // `Clamped` before it seeds the four edge sliders.
        var exposure = (display.PeerExposure ?? new CharacterExposure(0, 0, 0, 0)).Clamped();
        var top = CharacterSlider(panel, "위쪽 노출 영역", -1000, 1000,
            exposure.Top, "display-peer-area-top");
        var bottom = CharacterSlider(panel, "아래쪽 노출 영역", -1000, 1000,
            exposure.Bottom, "display-peer-area-bottom");
        var left = CharacterSlider(panel, "왼쪽 노출 영역", -1000, 1000,
            exposure.Left, "display-peer-area-left");
        var right = CharacterSlider(panel, "오른쪽 노출 영역", -1000, 1000,
            exposure.Right, "display-peer-area-right");
        var values = new TextBlock { Margin = new Thickness(0, 10, 0, 0) };
        panel.Children.Add(values);
        // The preview uses the current room, or else the first room that has members. It excludes
        // my own member and keeps at most five, and that count feeds `PeerBaseHeight`. With nobody
        // to show, one placeholder member is added, so `members[0]` always exists.
        var previewRoom = Current ?? snapshot.Rooms.FirstOrDefault(x => x.Members.Count > 0);
        var members = previewRoom?.Members.Where(x => x.Id != snapshot.Me.Id).Take(5).ToList() ?? new();
        if (members.Count == 0)
            members.Add(new Member { Name = "타 캐릭터", Id = "preview-peer" });
        // The preview receives the slider controls themselves and a factory that reads the edge
        // sliders when called, so every redraw uses the live slider positions rather than the
        // values at construction.
        var preview = new CharacterPreviewEditor(members[0], false, PeerBaseHeight(members.Count), 0,
            scale, offsetX, offset, () => new CharacterExposure(top.Value, bottom.Value, left.Value, right.Value));
        void ShowValues() => values.Text =
            $"배율 {scale.Value:0.##}배 · 세로 {offset.Value:0}% · 가로 {offsetX.Value:0}% · 위 {top.Value:0} · 아래 {bottom.Value:0} · 왼쪽 {left.Value:0} · 오른쪽 {right.Value:0}";
        foreach (var control in new[] { scale, offsetX, offset, top, bottom, left, right })
            control.ValueChanged += (_, _) => ShowValues();
        // The preview follows scale and offsets itself; the edges redraw it here.
        foreach (var edge in new[] { top, bottom, left, right })
            edge.ValueChanged += (_, _) => preview.Refresh();
        ShowValues();
        // The preview is started only after the window has loaded, not while the dialog is still
        // being assembled.
        window.Loaded += (_, _) => preview.Start();
        buttons.Children.Add(Button("기본값", (_, _) =>
        {
            // Resets the sliders only. Nothing reaches `display` until Save is pressed.
            scale.Value = 1; offset.Value = 0; offsetX.Value = 0;
            top.Value = bottom.Value = left.Value = right.Value = 0;
        }));
        buttons.Children.Add(Button("저장", (_, _) =>
        {
            display.RoomScale = scale.Value;
            display.PeerOffsetY = offset.Value;
            display.PeerOffsetX = offsetX.Value;
            display.PeerExposure = new CharacterExposure(top.Value, bottom.Value, left.Value, right.Value).Clamped();
            // When every slider sits at its default, the exposure stored just above is replaced
            // with null, so defaults are kept as "no exposure". This test includes scale: with
            // scale 1.5 and all edges at 0, a zero exposure object is kept instead.
            if (scale.Value == 1 && offset.Value == 0 && offsetX.Value == 0 && top.Value == 0 && bottom.Value == 0 && left.Value == 0 && right.Value == 0)
                display.PeerExposure = null;
            display.Save();
            // Empties `lastRender` before `Render`, the same pairing the emotion shortcut uses, so
            // the saved peer settings show up in the room view before the dialog closes.
            lastRender = "";
            Render();
            window.Close();
        }));
        buttons.Children.Add(Button("취소", (_, _) => window.Close()));
        ArrangeCharacterPreview(window, panel, preview);
        return window;
    }

    /// <summary>
    /// Builds the peer dialog, lets `Floating.Prepare` set it up, then shows it modally; the call
    /// returns only when the dialog closes.
    /// </summary>
    private void PeerDisplayOptions() { var window = CreatePeerDisplayOptionsWindow(); Floating.Prepare(window, false); window.ShowDialog(); }

    private Window CreateDisplayOptionsWindow()
    {
        var window = DisplayWindow("환경설정 · 로그창", out var panel, out var buttons);
        panel.Children.Add(new TextBlock { Text = "로그창 조절", FontSize = 18, FontWeight = FontWeights.Bold });
        // The slider runs from 112 up to `LogHeight(600)` and starts at the stored height passed
        // through `LogHeight`. The default button below moves it to 272.
        var logHeight = CharacterSlider(panel, "로그창 높이 (테두리 드래그로도 조절 가능)", 112, LogHeight(600), LogHeight(display.LogHeight), "display-log-height");
        buttons.Children.Add(Button("기본값", (_, _) => logHeight.Value = 272));
        // Unlike the peer dialog, Save here resizes the live log window and applies the display
        // without closing the dialog, so the user can keep adjusting.
        buttons.Children.Add(Button("저장", (_, _) =>
        {
            display.LogHeight = LogHeight(logHeight.Value);
            SetLogSize(display.LogWidth, display.LogHeight);
            ApplyDisplay(window);
        }));
        buttons.Children.Add(Button("취소", (_, _) => window.Close()));
        return window;
    }

    private void DisplayOptions() { var window = CreateDisplayOptionsWindow(); Floating.Prepare(window, false); window.ShowDialog(); }

    /// <summary>
    /// Dropdown index 0 never counts as an explicit choice, and "neutral" is reported as "base".
    /// Otherwise a guess is made only while the user is typing. Negations are tested first and win
    /// outright: "안 슬퍼 ㅋㅋ" gives null. The groups are then tried in order sad, angry, surprised,
    /// happy, so "헉 ㅋㅋ" gives "surprised" and "ㅠ 화나" gives "sad".
    /// </summary>
    private string SelectedEmotion()
    {
        int i = emotion.SelectedIndex;
        if (i > 0 && i < EmotionCodes.Length) return EmotionCodes[i] == "neutral" ? "base" : EmotionCodes[i];
        if (!InputTyping) return null;
        string text = input.Text;
        if (text.Contains("안 슬퍼") || text.Contains("안 화나")) return null;
        return new[] { "ㅠ", "슬퍼", "속상" }.Any(text.Contains) ? "sad" :
            new[] { "화나", "짜증" }.Any(text.Contains) ? "angry" :
            new[] { "헉", "?!" }.Any(text.Contains) ? "surprised" :
            new[] { "ㅋㅋ", "ㅎㅎ", "기뻐", "고마" }.Any(text.Contains) ? "happy" : null;
    }

    /// <summary>
    /// Does nothing on the home screen or outside a room. Each stored hotkey string is parsed again
    /// on every key press. A string that fails to parse throws, and that exception is swallowed, so
    /// one bad entry does not stop the rest from being checked. The first matching gesture whose
    /// emotion code exists selects that emotion, forces a redraw and marks the key handled.
    /// </summary>
    private void EmotionShortcut(object sender, KeyEventArgs e)
    {
        if (homeMode || Current == null) return;
        foreach (var item in display.EmotionHotkeys ?? new())
        {
            try
            {
                if (new KeyGestureConverter().ConvertFromInvariantString(item.Value) is KeyGesture gesture && gesture.Matches(this, e))
                {
                    int index = Array.IndexOf(EmotionCodes, item.Key);
                    if (index < 0) continue;
                    emotion.SelectedIndex = index;
                    lastRender = ""; Render(); e.Handled = true; return;
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Modal editor with one read-only box per emotion code. The boxes record key presses instead
    /// of typed text, and the result replaces `display.EmotionHotkeys` as a whole.
    /// </summary>
    private void EmotionShortcutOptions()
    {
        var window = new Window
        {
            Title = "감정표현 단축키",
            Width = 430,
            SizeToContent = SizeToContent.Height,
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Topmost = true
        };
        var panel = new StackPanel { Margin = new Thickness(18) };
        window.Content = panel;
        panel.Children.Add(new TextBlock
        {
            Text = "입력칸을 누르고 원하는 키 조합을 입력하세요. Ctrl/Alt 조합 또는 F1~F12를 사용합니다. Backspace는 해제합니다. 앱이 활성화된 동안 작동합니다.",
            TextWrapping = TextWrapping.Wrap
        });
        var fields = new Dictionary<string, TextBox>();
        for (int i = 0; i < EmotionCodes.Length; i++)
        {
            var code = EmotionCodes[i];
            var row = new DockPanel { Margin = new Thickness(0, 8, 0, 0) };
            row.Children.Add(new TextBlock
            {
                Text = EmotionLabels[i],
                Width = 64,
                VerticalAlignment = VerticalAlignment.Center
            });
            var field = new TextBox { IsReadOnly = true, Text = display.EmotionHotkeys?.GetValueOrDefault(code) ?? "", MinHeight = 30 };
            fields[code] = field;
            row.Children.Add(field);
            panel.Children.Add(row);
            // Every key is marked handled, so nothing is typed into the box and keys such as Tab
            // stay inside it. Alt combinations arrive as `Key.System`, with the real key in
            // `SystemKey`. Pressing only a modifier is ignored so the box waits for the main key.
            // `KeyGesture` rejects unsupported combinations such as a bare letter by throwing, and
            // the catch then leaves the previous text in place.
            field.PreviewKeyDown += (_, e) =>
            {
                e.Handled = true;
                Key key = e.Key == Key.System ? e.SystemKey : e.Key;
                if (key == Key.Back) { field.Text = ""; return; }
                if (key is Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt or Key.LeftShift or Key.RightShift or Key.LWin or Key.RWin) return;
                try
                {
                    var gesture = new KeyGesture(key, Keyboard.Modifiers);
                    field.Text = new KeyGestureConverter().ConvertToInvariantString(gesture) ?? "";
                }
                catch { }
            };
        }
        panel.Children.Add(Button("저장", (_, _) =>
        {
            // Empty boxes are dropped, so a cleared emotion gets no hotkey. Duplicates are
            // compared case-insensitively: "Ctrl+1" on two emotions shows the message, saves
            // nothing and keeps the window open.
            var values = fields.Where(x => x.Value.Text.Length > 0)
                .ToDictionary(x => x.Key, x => x.Value.Text);
            if (values.Values.Distinct(StringComparer.OrdinalIgnoreCase).Count() != values.Count)
            {
                MessageBox.Show(window, "같은 단축키를 두 감정에 지정할 수 없습니다.");
                return;
            }
            try
            {
                // The in-memory dictionary is replaced before `Save`. If saving throws, the error
                // is shown and the window stays open, but `display` already holds the new hotkeys.
                display.EmotionHotkeys = values;
                display.Save();
                window.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(window, ex.Message, "저장 실패");
            }
        }));
        Floating.Prepare(window, false);
        window.ShowDialog();
    }

    /// <summary>
    /// Styles the "new message" button. The control template is parsed from XAML at runtime and
    /// replaces the default chrome with a rounded border. `TemplateBinding` makes the background,
    /// border and padding set above take effect, and the hover and press triggers override the
    /// background.
    /// </summary>
    private void StyleFresh()
    {
        fresh.Content = "새 메시지  ↓";
        fresh.Foreground = Theme.Ink;
        fresh.Background = Brushes.White;
        fresh.BorderBrush = Theme.Line;
        fresh.BorderThickness = new Thickness(1);
        fresh.Padding = new Thickness(14, 8, 14, 8);
        fresh.FontSize = 12;
        fresh.MinHeight = 34;
        fresh.Cursor = Cursors.Hand;
        fresh.HorizontalAlignment = HorizontalAlignment.Right;
        fresh.VerticalAlignment = VerticalAlignment.Bottom;
        fresh.Margin = new Thickness(8, 8, 12, 12);
        fresh.Template = (ControlTemplate)XamlReader.Parse(
            "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='Button'>" +
            "<Border Background='{TemplateBinding Background}' BorderBrush='{TemplateBinding BorderBrush}' BorderThickness='{TemplateBinding BorderThickness}' CornerRadius='18' Padding='{TemplateBinding Padding}'>" +
            "<ContentPresenter HorizontalAlignment='Center' VerticalAlignment='Center'/>" +
            "</Border>" +
            "<ControlTemplate.Triggers>" +
            "<Trigger Property='IsMouseOver' Value='True'><Setter Property='Background' Value='#EEF0FF'/></Trigger>" +
            "<Trigger Property='IsPressed' Value='True'><Setter Property='Background' Value='#E1E5FF'/></Trigger>" +
            "</ControlTemplate.Triggers></ControlTemplate>");
    }

    /// <summary>
    /// Moves `chatPanel` out of its previous parent into a borderless, transparent,
    /// topmost-matching window. The 18px host margin on each side is the 36 that width conversions
    /// here add and subtract, and the starting height is capped at the work-area height.
    /// </summary>
    private void CreateLogWindow()
    {
        var host = new Grid { Margin = new Thickness(18) };
        chatPanel.Margin = new Thickness(0);
        host.Children.Add(chatPanel);
        logWindow = new Window
        {
            Title = "이세계톡 · 대화 로그",
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            AllowsTransparency = true,
            Background = Brushes.Transparent,
            ShowInTaskbar = false,
            Topmost = Topmost,
            Content = host,
            Width = display.LogWidth + 36,
            Height = Math.Min(SystemParameters.WorkArea.Height, display.LogHeight + LogOverhead)
        };
        // x and y are each -1, 0 or 1 and pick the edge; 0 means the handle stretches along that
        // axis. Edge strips are 10px thick and inset 16px, so the 18px corner squares stay free
        // for diagonal resizing.
        Border Handle(int x, int y, Cursor cursor)
        {
            var border = new Border
            {
                Background = Brushes.Transparent,
                Cursor = cursor,
                HorizontalAlignment = x == 0 ? HorizontalAlignment.Stretch : (x < 0 ? HorizontalAlignment.Left : HorizontalAlignment.Right),
                VerticalAlignment = y == 0 ? VerticalAlignment.Stretch : (y < 0 ? VerticalAlignment.Top : VerticalAlignment.Bottom)
            };
            if (x == 0) { border.Height = 10; border.Margin = new Thickness(16, 0, 16, 0); }
            else if (y == 0) { border.Width = 10; border.Margin = new Thickness(0, 16, 0, 16); }
            else border.Width = border.Height = 18;
            // A double click is ignored. The mouse is captured so moves keep arriving after the
            // pointer leaves the thin strip, and the Move and Up handlers are attached for each
            // drag and detached on release so they do not pile up.
            border.MouseLeftButtonDown += (_, e) =>
            {
                if (e.ClickCount == 2) return;
                border.CaptureMouse();
                border.MouseMove += Move;
                border.MouseLeftButtonUp += Up;
                void Move(object moveSender, MouseEventArgs arg)
                {
                    var point = arg.GetPosition(logWindow);
                    var working = SystemParameters.WorkArea;
                    double left = logWindow.Left, top = logWindow.Top, width = logWindow.Width, height = logWindow.Height;
                    // Position is relative to the log window. The +9 is half the 18px handle,
                    // putting the edge under the middle of the grabbed handle.
                    // The left and top edges move and resize together, so the opposite edge stays.
                    if (x < 0) { left = logWindow.Left + point.X + 9; width = logWindow.Width - point.X - 9; }
                    else if (x > 0) width = point.X + 9;
                    if (y < 0) { top = logWindow.Top + point.Y + 9; height = logWindow.Height - point.Y - 9; }
                    else if (y > 0) height = point.Y + 9;
                    logWindow.MinWidth = 320;
                    logWindow.MinHeight = LogHeight(112) + LogOverhead;
                    // The clamps keep the window inside the work area with at least 320 wide and
                    // LogHeight(112)+LogOverhead tall. Left and Top are set first because the
                    // width and height limits depend on them.
                    logWindow.Left = Math.Clamp(left, working.Left, working.Right - 320);
                    logWindow.Top = Math.Clamp(top, working.Top, working.Bottom - (LogHeight(112) + LogOverhead));
                    // Example: with a work area right edge of 1920, a left edge dragged to 1800 is
                    // clamped to 1600 (1920 − 320). The width limit then becomes 1920 − 1600 =
                    // 320, so the window is held at its minimum width against the screen edge.
                    logWindow.Width = Math.Clamp(width, 320, working.Right - logWindow.Left);
                    logWindow.Height = Math.Clamp(height, LogHeight(112) + LogOverhead, working.Bottom - logWindow.Top);
                }
                void Up(object upSender, MouseButtonEventArgs arg)
                {
                    border.ReleaseMouseCapture();
                    border.MouseMove -= Move;
                    border.MouseLeftButtonUp -= Up;
                    // Each drag ends by writing the new size and position into the settings.
                    SaveLogBounds();
                }
            };
            return border;
        }
        foreach (var handle in new[]
        {
            Handle(-1,0,Cursors.SizeWE), Handle(1,0,Cursors.SizeWE),
            Handle(0,-1,Cursors.SizeNS), Handle(0,1,Cursors.SizeNS),
            Handle(-1,-1,Cursors.SizeNWSE), Handle(1,1,Cursors.SizeNWSE),
            Handle(1,-1,Cursors.SizeNESW), Handle(-1,1,Cursors.SizeNESW)
        })
            host.Children.Add(handle);
        // The log window only hides its Close request: Closing is cancelled unless `logClosing` is
        // set, so the window and `chatPanel` stay alive. Each size change queues a settings save.
        logWindow.Loaded += (_, _) => InstantOpenAero.Suppress(logWindow);
        logWindow.SizeChanged += (_, _) => QueueSaveDisplay();
        logWindow.PreviewMouseLeftButtonDown += (_, _) => BringToFront();
        logWindow.Closing += (_, e) => { if (!logClosing) e.Cancel = true; };
        // When the main window moves, the log window moves by the same distance. For example, a
        // main window moved 40px right pushes the log window 40px right. This runs only after
        // `ShowLogWindow` has placed the window, and the new position then becomes the baseline.
        LocationChanged += (_, _) =>
        {
            if (logWindow == null || !logPositioned) return;
            logWindow.Left += Left - logOwnerLeft;
            logWindow.Top += Top - logOwnerTop;
            logOwnerLeft = Left;
            logOwnerTop = Top;
            SaveLogBounds();
        };
        // Minimizing the main window hides the log window, and restoring it shows the log window
        // again in normal state.
        StateChanged += (_, _) =>
        {
            if (WindowState == WindowState.Minimized)
                logWindow?.Hide();
            else if (logWindow != null)
            {
                logWindow.WindowState = WindowState.Normal;
                logWindow.Show();
            }
        };
    }

    /// <summary>
    /// The log window is placed only on its first show. Horizontally it sits 30px inside the main
    /// window's right edge plus the saved X offset. Vertically it uses the saved offset from the
    /// top if one exists, otherwise it sits 20px above the stage area. `Math.Max` keeps each
    /// clamp's upper bound at least its lower bound, which `Math.Clamp` requires: a 1000px-wide log
    /// window on an 800px work area is pinned to the left edge. The owner baseline is reset on
    /// every call so later main-window moves are measured from here.
    /// </summary>
    private void ShowLogWindow(double stageHeight)
    {
        if (logWindow == null || logClosing || WindowState == WindowState.Minimized) return;
        logWindow.Owner ??= this;
        if (!logPositioned)
        {
            var working = SystemParameters.WorkArea;
            double preferredLeft = Left + Width - logWindow.Width - 30 + display.LogOffsetX;
            logWindow.Left = Math.Clamp(preferredLeft, working.Left, Math.Max(working.Left, working.Right - logWindow.Width));
            double preferredTop = display.LogPositionSaved
                ? Top + display.LogOffsetY
                : Top + Height - stageHeight - logWindow.Height - 20;
            logWindow.Top = Math.Clamp(preferredTop, working.Top, Math.Max(working.Top, working.Bottom - logWindow.Height));
            logPositioned = true;
        }
        logOwnerLeft = Left;
        logOwnerTop = Top;
        if (!logWindow.IsVisible) logWindow.Show();
    }

    /// <summary>
    /// Inverts the placement formula in `ShowLogWindow`, so the next first show reproduces the same
    /// spot. Example: main Left 100, Width 1200 and log Width 400 give a default Left of 870, so a
    /// log window at 800 stores an X offset of −70. Height prefers the scroller's measured height
    /// and falls back to the window height minus `LogOverhead`. Width loses the 36px margin, and
    /// both values have the floors shown.
    /// </summary>
    private void RememberLogBounds()
    {
        if (logWindow == null) return;
        display.LogWidth = Math.Max(320, logWindow.Width - 36);
        display.LogHeight = Math.Max(112,
            scroller.ActualHeight > 0 ? scroller.ActualHeight : logWindow.Height - LogOverhead);
        display.LogOffsetX = logWindow.Left - (Left + Width - logWindow.Width - 30);
        display.LogOffsetY = logWindow.Top - Top;
        display.LogPositionSaved = true;
    }

    /// <summary>
    /// Layout is updated first so `scroller.ActualHeight` reflects the latest resize before it is
    /// read. A failed save is ignored, since this runs on every drag end and window move.
    /// </summary>
    private void SaveLogBounds()
    {
        logWindow?.UpdateLayout();
        RememberLogBounds();
        try { display.Save(); }
        catch { }
    }

    /// <summary>
    /// The 36px margin is added back to the width. The height overhead is measured from the live
    /// layout once the scroller has a size, and otherwise falls back to `LogOverhead`. The total
    /// height is capped at the work-area height.
    /// </summary>
    private void SetLogSize(double width, double height)
    {
        if (logWindow == null) return;
        logWindow.Width = width + 36;
        double overhead = scroller.ActualHeight > 0
            ? logWindow.ActualHeight - scroller.ActualHeight : LogOverhead;
        logWindow.Height = Math.Min(SystemParameters.WorkArea.Height, height + overhead);
    }

    /// <summary>
    /// Compares the trimmed search text ignoring case under the current culture. An empty search
    /// box matches every title, because every string contains the empty string.
    /// </summary>
    private bool MatchesRoom(string title) =>
        title.Contains(roomSearch.Text.Trim(), StringComparison.CurrentCultureIgnoreCase);
}
