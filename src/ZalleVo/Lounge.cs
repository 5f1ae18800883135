/*
 * Part of the Lounge window that switches between a home layout and a chat layout, renders the
 * home screen, polls the server and builds styled buttons. Home rendering is cached by string keys
 * (lastHomeAvatar, lastRoomList, lastFriends), so controls are rebuilt only when the serialized
 * data differs. ShowHome clears the avatar and room keys so the next Render rebuilds them. Refresh
 * fetches a snapshot, loads its avatar assets, swaps it in, then calls Render and MarkRead; the
 * busy flag stops overlapping refreshes.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Markup;

namespace ZalleVo;

public partial class Lounge : Window
{
    /// <summary>
    /// Stops the timer before Login runs, then reports true only when Login did not leave the
    /// window in demo mode.
    /// </summary>
    public bool StartLogin() { timer.Stop(); Login(); return !demo; }
    private void ShowHome()
    {
        // The current layout's position is remembered before resizing, and RestorePosition runs
        // only after the clamping below.
        RememberPosition();
        homeMode = true;
        logWindow?.Hide();
        selected = null;
        input.Clear();
        // With no room selected, the typing flag is cleared.
        snapshot.Me.Typing = false;
        Content = homeLayout;
        // Width is capped at 586 or the work area width. Height is the clip height plus 556,
        // capped at the work area height.
        Width = Math.Min(586, SystemParameters.WorkArea.Width);
        Height = Math.Min(SystemParameters.WorkArea.Height, display.ClipHeight + 556);
        // Math.Max keeps the upper bound at or above the lower one, so Math.Clamp never throws.
        // For example, with Left 0, Right 500 and Width 586, the bound is max(0, -86) = 0, so Left
        // becomes 0.
        Left = Math.Clamp(Left, SystemParameters.WorkArea.Left, Math.Max(SystemParameters.WorkArea.Left, SystemParameters.WorkArea.Right - Width));
        Top = Math.Clamp(Top, SystemParameters.WorkArea.Top, Math.Max(SystemParameters.WorkArea.Top, SystemParameters.WorkArea.Bottom - Height));
        RestorePosition();
        // Emptying both cache keys forces RenderHome to rebuild the avatar and the room list.
        lastHomeAvatar = "";
        lastRoomList = "";
        Render();
    }
    private void RenderHome()
    {
        RenderHomeFriends();
        var me = HomeMe;
        // Any change in identity, name, character, avatar revision or size gives a new key, which
        // rebuilds the actor. CharacterSize(me) is assumed non-null.
        var avatarKey = me.Id + me.Name + me.UserName + me.CharacterId + me.CharacterName + me.AvatarRevision + CharacterSize(me);
        if (lastHomeAvatar != avatarKey)
        {
            lastHomeAvatar = avatarKey;
            homeAvatar.Children.Clear();
            homeAvatar.Children.Add(CreateActor(me, null, CharacterSize(me)!.SelfHeight, true, 320));
        }
        // The search text is part of the key, so typing in the search box also triggers a rebuild.
        // An unchanged key only refits the character.
        var roomKey = JsonSerializer.Serialize(new { Rooms = snapshot.Rooms.Select(r => new { r.Id, r.Title, r.IsPublic, r.Direct, r.At, r.Unread, Last = r.Messages.LastOrDefault() }), Open = snapshot.OpenRooms, Query = roomSearch.Text });
        if (lastRoomList == roomKey)
        {
            FitHomeCharacter();
            return;
        }
        lastRoomList = roomKey;
        roomList.Children.Clear();
        roomList.Children.Add(new TextBlock { Text = "참여 중인 채팅방 · " + snapshot.Rooms.Count(r => MatchesRoom(r.Title)), Foreground = Theme.Ink, Margin = new Thickness(8), FontWeight = FontWeights.SemiBold });
        // Newest rooms come first, ordered by At.
        foreach (var room in snapshot.Rooms.Where(r => MatchesRoom(r.Title)).OrderByDescending(r => r.At))
        {
            var item = new StackPanel();
            // The unread count is capped for display: 150 shows "99+", 5 shows "5", and 0 adds
            // nothing.
            item.Children.Add(new TextBlock { Text = (room.IsPublic ? "공개 · " : "🔒 ") + room.Title + (room.Unread > 0 ? "  · " + (room.Unread > 99 ? "99+" : room.Unread.ToString()) : ""), FontSize = 14, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis });
            var last = room.Messages.LastOrDefault();
            if (last != null) item.Children.Add(new TextBlock { Text = last.Name + " · " + last.Text, FontSize = 11, Opacity = .75, TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 340 });
            // Each iteration's room is captured separately, so every row selects or leaves its own
            // room.
            var button = Button("", (_, _) => Select(room.Id));
            button.Content = item;
            button.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            button.Padding = new Thickness(10);
            var row = new DockPanel();
            var leave = Button("퇴장", (_, _) => LeaveRoom(room.Id));
            leave.ToolTip = "채팅방 퇴장";
            // The leave button is docked right and added first, so the main button, added last,
            // fills the remaining width.
            DockPanel.SetDock(leave, Dock.Right);
            row.Children.Add(leave);
            row.Children.Add(button);
            roomList.Children.Add(row);
        }
        // The empty hint depends on the unfiltered count, so it is hidden when rooms exist but the
        // search hides them all.
        if (snapshot.Rooms.Count == 0) roomList.Children.Add(new TextBlock { Text = "친구를 추가하거나 위의 + 새 방 버튼으로 첫 대화를 시작하세요.", Foreground = Theme.Muted, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(8) });
        roomList.Children.Add(new Separator { Margin = new Thickness(0, 8, 0, 8) });
        roomList.Children.Add(new TextBlock { Text = "참여하지 않은 채팅방 · " + snapshot.OpenRooms.Count(r => MatchesRoom(r.Title)), Foreground = Theme.Ink, Margin = new Thickness(8), FontWeight = FontWeights.SemiBold });
        foreach (var open in snapshot.OpenRooms.Where(r => MatchesRoom(r.Title)).OrderByDescending(r => r.At))
        {
            var button = Button((open.IsPublic ? "공개 · " : "🔒 ") + open.Title + "  · " + open.MemberCount + "명", (_, _) => JoinOpenRoom(open));
            button.HorizontalContentAlignment = HorizontalAlignment.Left;
            button.Padding = new Thickness(10);
            var row = new DockPanel();
            var leave = Button("퇴장", (_, _) => LeaveOpenRoom(open));
            leave.ToolTip = "채팅방 퇴장";
            DockPanel.SetDock(leave, Dock.Right);
            row.Children.Add(leave);
            row.Children.Add(button);
            roomList.Children.Add(row);
        }
        // Shown only for a non-blank query when both filtered lists are empty.
        if (roomSearch.Text.Trim().Length > 0 && !snapshot.Rooms.Any(r => MatchesRoom(r.Title)) && !snapshot.OpenRooms.Any(r => MatchesRoom(r.Title))) roomList.Children.Add(new TextBlock { Text = "검색 결과가 없습니다.", Foreground = Theme.Muted, Margin = new Thickness(8) });
        if (snapshot.OpenRooms.Count == 0) roomList.Children.Add(new TextBlock { Text = "참여하지 않은 채팅방이 없습니다.", Foreground = Theme.Muted, Margin = new Thickness(8) });
        FitHomeCharacter();
    }
    private void RenderHomeFriends()
    {
        // The key covers only Id, Name and Blocked, so changes to other friend fields do not
        // rebuild the list.
        var key = JsonSerializer.Serialize(snapshot.Friends.Select(f => new { f.Id, f.Name, f.Blocked }));
        if (key == lastFriends) return;
        lastFriends = key;
        homeFriends.Children.Clear();
        homeFriends.Children.Add(new TextBlock { Text = "총 " + snapshot.Friends.Count + "명", Foreground = Theme.Muted, Margin = new Thickness(4, 4, 4, 8) });
        if (snapshot.Friends.Count == 0) homeFriends.Children.Add(new TextBlock { Text = "추가된 친구가 없습니다.", Foreground = Theme.Muted, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4) });
        foreach (var friend in snapshot.Friends.OrderBy(f => f.Name))
        {
            var b = Button(friend.Name, (_, _) => OpenDirect(friend));
            b.HorizontalContentAlignment = HorizontalAlignment.Left;
            // Replaces the text content set by Button with a trimmed TextBlock capped at 145
            // pixels.
            b.Content = new TextBlock { Text = friend.Name, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 145 };
            b.ToolTip = friend.Name + " · 개인 대화";
            homeFriends.Children.Add(b);
        }
    }
    private async Task Refresh()
    {
        // A refresh already in flight makes this call return immediately. The finally block resets
        // busy even when an exception is thrown.
        if (busy) return;
        busy = true;
        try
        {
            if (!demo)
            {
                // Demo mode skips the network and re-renders the existing snapshot.
                var result = await http.GetFromJsonAsync<Snapshot>(server + "/api/snapshot?assets=refs", json);
                if (result != null)
                {
                    // Assets load before the snapshot is replaced, so Render sees the new snapshot
                    // only after that step finishes.
                    await LoadAvatarAssets(result);
                    snapshot = result;
                    // Stores server time minus local time; a server 2 seconds ahead gives +2000.
                    offsetMs = (result.ServerTime - DateTimeOffset.UtcNow).TotalMilliseconds;
                }
                // When the result is null, the status still uses the previous snapshot's name.
                status.Text = "연결됨 · 텍스트 채팅 · " + snapshot.Me.Name;
            }
            Render();
            await MarkRead();
        }
        catch
        {
            status.Text = "연결 끊김 · 전송 실패 시 재시도/취소 가능";
        }
        finally { busy = false; }
    }
    /// <summary>
    /// Clamps to between 112 and the work area height minus 130. Math.Max keeps the range valid on
    /// small screens: with a height of 200 the upper bound is 112, so the result is always 112.
    /// </summary>
    private double LogHeight(double requested) => Math.Clamp(requested, 112, Math.Max(112, SystemParameters.WorkArea.Height - 130));
    private static Button Button(string text, RoutedEventHandler click)
    {
        // The template is parsed on every call, so each button gets its own instance. The triggers
        // change the border on hover, thicken it to 2 on keyboard focus, dim to 0.8 when pressed
        // and to 0.45 when disabled.
        var buttonStyle = """<ControlTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation" TargetType="Button"><Border Name="surface" Background="{TemplateBinding Background}" BorderBrush="{TemplateBinding BorderBrush}" BorderThickness="1" CornerRadius="9" Padding="{TemplateBinding Padding}"><ContentPresenter HorizontalAlignment="{TemplateBinding HorizontalContentAlignment}" VerticalAlignment="Center"/></Border><ControlTemplate.Triggers><Trigger Property="IsMouseOver" Value="True"><Setter TargetName="surface" Property="BorderBrush" Value="#5264D9"/></Trigger><Trigger Property="IsKeyboardFocused" Value="True"><Setter TargetName="surface" Property="BorderBrush" Value="#5264D9"/><Setter TargetName="surface" Property="BorderThickness" Value="2"/></Trigger><Trigger Property="IsPressed" Value="True"><Setter TargetName="surface" Property="Opacity" Value="0.8"/></Trigger><Trigger Property="IsEnabled" Value="False"><Setter TargetName="surface" Property="Opacity" Value="0.45"/></Trigger></ControlTemplate.Triggers></ControlTemplate>""";
        var button = new Button { Content = text, Margin = new Thickness(3), Padding = new Thickness(10, 7, 10, 7), MinHeight = 34, Background = Theme.Soft, BorderBrush = Theme.Line, Foreground = Theme.Ink, Cursor = Cursors.Hand, Template = (ControlTemplate)XamlReader.Parse(buttonStyle), HorizontalContentAlignment = HorizontalAlignment.Center };
        button.Click += click;
        return button;
    }
    private static Button Primary(string text, RoutedEventHandler click)
    {
        // Reuses the base button and overrides only the colors and weight.
        var button = Button(text, click);
        button.Background = Theme.Accent;
        button.BorderBrush = Theme.Accent;
        button.Foreground = Brushes.White;
        button.FontWeight = FontWeights.SemiBold;
        return button;
    }
    private static Border Panel(UIElement child) => new SoftPanel { Child = child, CornerRadius = new CornerRadius(16), Padding = new Thickness(12), Background = Theme.Surface, BorderBrush = Theme.Line, BorderThickness = new Thickness(1) };
    private void Bright(bool on)
    {
        // Resets the chat panel to full opacity and the surface background, then animates the
        // window's opacity.
        chatPanel.Opacity = 1;
        chatPanel.Background = Theme.Surface;
        UpdateOpacity();
    }
    /// <summary>
    /// Fades to 1 when the window is active or hovered, otherwise to 0.9, over 0.2 seconds.
    /// </summary>
    private void UpdateOpacity() => root.BeginAnimation(OpacityProperty, new DoubleAnimation(IsActive || IsMouseOver ? 1 : .9, TimeSpan.FromSeconds(.2)));
    private void SavePosition() => RememberPosition();
    /// <summary>
    /// Null when nothing is selected or the selected room is no longer in the snapshot.
    /// </summary>
    private Room? Current => snapshot.Rooms.FirstOrDefault(r => r.Id == selected);
    private void Select(string id)
    {
        RememberPosition();
        homeMode = false;
        Content = root;
        Width = chatWidth;
        Height = chatHeight;
        // Unlike ShowHome, only the right and bottom edges are limited here; there is no lower
        // bound.
        Left = Math.Min(Left, SystemParameters.WorkArea.Right - Width);
        Top = Math.Min(Top, SystemParameters.WorkArea.Bottom - Height);
        selected = id;
        display.LastRoomId = id;
        RestorePosition();
        // Setting following and clearing lastRender forces a full chat render, which is then
        // scrolled to the newest message.
        following = true;
        lastRender = "";
        Render();
        scroller.ScrollToEnd();
        // The log window opens only while the main window is visible.
        if (IsVisible) ShowLogWindow(0);
    }
}
