/*
 * Handles the lounge menu commands: room visibility, nickname change, friend requests, leaving a
 * room, always-on-top, logout and quit. Commands that reach the server go through lounge.Action
 * wrapping lounge.Post; in demo mode, room visibility and nickname edits only change in-memory
 * data, clear lastRender and call Render to force a redraw. RequestEntry, FriendEntry and
 * RoomEntry each pair one Member or Room with the MenuScope, so buttons for a single list item can
 * act on that item through the shared lounge.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Windows;
using System.Windows.Controls;

namespace ZalleVo;

public partial class Lounge : Window
{
    private sealed partial class MenuScope
    {
        internal void OpenRoomOptions(object c, RoutedEventArgs e)
        {
            // Options apply only to an open group room; direct chats are rejected with a message.
            if (lounge.Current == null) { MessageBox.Show("설정할 채팅방을 먼저 열어 주세요."); return; }
            if (lounge.Current.Direct) { MessageBox.Show("개인 대화는 비공개입니다."); return; }
            var room = lounge.Current;
            var options = new Window { Title = "채팅방 옵션", Width = 360, Height = 190, Owner = w, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            var stack = new StackPanel { Margin = new Thickness(18) };
            stack.Children.Add(new TextBlock { Text = room.Title, FontWeight = FontWeights.SemiBold });
            var check = new CheckBox { Content = "공개 채팅방 (누구나 입장 가능)", IsChecked = room.IsPublic, Margin = new Thickness(0, 15, 0, 15) };
            stack.Children.Add(check);
            stack.Children.Add(Button("저장", SaveVisibility));
            options.Content = stack;
            Floating.Prepare(options, false);
            // ShowDialog blocks until the dialog closes; only SaveVisibility closes it from code.
            options.ShowDialog();

            // Local handler that captures room, check and options. The server path closes the
            // dialog only after both the post and the refresh succeed; on failure it shows the
            // error and leaves the dialog open for another try.
            async void SaveVisibility(object sender, RoutedEventArgs args)
            {
                if (lounge.demo) { room.IsPublic = check.IsChecked == true; lounge.lastRender = ""; lounge.Render(); options.Close(); return; }
                try
                {
                    await lounge.Post($"/api/rooms/{room.Id}/visibility", new { isPublic = check.IsChecked == true });
                    await lounge.Refresh();
                    options.Close();
                }
                catch (Exception x) { MessageBox.Show(x.Message, "설정 실패"); }
            }
        }
        internal async void EditNickname(object c, RoutedEventArgs e)
        {
            var name = lounge.Ask("유저 닉네임 수정", "닉네임 (1~30자, 중복 불가)", lounge.snapshot.Me.Name);
            if (name == null) return;
            // The trimmed text is both checked and saved, so "  Ann  " becomes "Ann", and an
            // answer of only spaces is rejected.
            if (string.IsNullOrWhiteSpace(name) || name.Trim().Length > 30) { MessageBox.Show("대화명은 1~30자입니다."); return; }
            if (lounge.demo) { lounge.snapshot.Me.Name = name.Trim(); lounge.lastRender = ""; lounge.Render(); return; }
            await lounge.Action(() => lounge.Post("/api/profile", new { name = name.Trim() }));
        }
        internal async void RequestFriend(object c, RoutedEventArgs e)
        {
            var id = lounge.Ask("친구 요청", "상대방의 유저 닉네임", "");
            // A null answer from Ask means the prompt was cancelled, so no request is sent.
            if (id == null) return;
            await lounge.Action(() => lounge.Post("/api/friends/request", new { user = id }));
        }
        /// <summary>
        /// Closes the menu first, then awaits group creation.
        /// </summary>
        internal async void NewGroup(object c, RoutedEventArgs e) { w.Close(); await lounge.CreateGroup(); }
        internal async void LeaveRoom(object c, RoutedEventArgs e)
        {
            // With no selected room it returns without asking; otherwise the warning text depends
            // on whether the current room is public, and it proceeds only on Yes.
            if (lounge.selected == null || MessageBox.Show(lounge.Current?.IsPublic == true ? "공개방에서 퇴장합니다. 목록에서 다시 참여할 수 있습니다." : "퇴장하면 다시 초대받아야 합니다.",
                "채팅방 퇴장", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            await lounge.Action(() => lounge.Post($"/api/rooms/{lounge.selected}/leave", new { }));
        }
        internal void UpdateAlwaysOnTop()
        {
            alwaysOnTop.Content = $"옵션 · 항상 위에 표시: {(lounge.Topmost ? "켜짐 ✓" : "꺼짐")}";
            alwaysOnTop.ToolTip = lounge.Topmost ? "현재 켜짐 · 클릭하면 해제합니다." : "현재 꺼짐 · 클릭하면 항상 위에 표시합니다.";
        }
        internal void ToggleAlwaysOnTop(object c, RoutedEventArgs e)
        {
            lounge.Topmost = !lounge.Topmost;
            // The log window, when present, follows the lounge's topmost setting.
            if (lounge.logWindow != null) lounge.logWindow.Topmost = lounge.Topmost;
            UpdateAlwaysOnTop();
        }
        internal async void Logout(object c, RoutedEventArgs e)
        {
            // Demo sessions skip the server call; the local reset below runs in both cases,
            // dropping the token, the auth header, the snapshot, the failed entries and the
            // selection.
            if (!lounge.demo) await lounge.Action(() => lounge.Post("/api/logout", new { }));
            lounge.timer.Stop();
            lounge.token = null; lounge.http.DefaultRequestHeaders.Authorization = null;
            lounge.demo = true; lounge.snapshot = new Snapshot(); lounge.failed.Children.Clear();
            lounge.selected = null;
            w.Close();
            lounge.Hide();
            lounge.Login();
            // If Login returns with demo still set, the lounge window is closed instead of staying
            // hidden.
            if (lounge.demo) lounge.Close();
        }
        internal void Quit(object c, RoutedEventArgs e) { lounge.Close(); }
    }

    private sealed class RequestEntry
    {
        public Member request = null!;
        public MenuScope owner = null!;

        internal async void Accept(object c, RoutedEventArgs e)
        {
            await owner.lounge.Action(() => owner.lounge.Post("/api/friends/accept", new { user = request.Id }));
        }
    }

    private sealed class FriendEntry
    {
        public Member friend = null!;
        public MenuScope owner = null!;

        internal async void StartChat(object c, RoutedEventArgs e)
        {
            // Opens a direct room named after the friend, with that friend's Id as the only listed
            // member.
            await owner.lounge.Action(() => owner.lounge.Post("/api/rooms", new { title = friend.Name, members = new[] { friend.Id }, direct = true }));
        }
        internal async void Invite(object c, RoutedEventArgs e)
        {
            // Invites into the currently selected room; nothing is sent when no room is selected.
            if (owner.lounge.selected == null) return;
            await owner.lounge.Action(() => owner.lounge.Post($"/api/rooms/{owner.lounge.selected}/invite", new { user = friend.Id }));
        }
    }

    private sealed class RoomEntry
    {
        public Room room = null!;
        public MenuScope owner = null!;

        internal void Open(object c, RoutedEventArgs e)
        {
            // Selects the room before closing the menu window.
            owner.lounge.Select(room.Id);
            owner.w.Close();
        }
    }
}
