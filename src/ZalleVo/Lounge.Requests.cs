/*
 * Partial Lounge members that build modal dialogs for avatar state images, the main menu and
 * free-text prompts, send JSON POST requests to the server and turn failures into exceptions
 * carrying the server's "error" text, send chat messages with a retry row on failure, and keep a
 * reconnecting WebSocket that reacts to server notices. Server calls go through Post, or through
 * Action, which shows any exception in a message box. They share the demo flag, which skips the
 * server, the lifetime cancellation token, the shared http client, and the lastRender and
 * following fields, which are reset after successful changes.
 */
using System.IO.Compression;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Microsoft.Win32;

namespace ZalleVo
{
    public partial class Lounge : Window
    {
        /// <summary>
        /// Opens a modal window with one row per avatar state, showing whether
        /// RoomMe.AvatarVariants holds that key. Upload delegates to UploadAvatar. Default clears
        /// the server image, refreshes, then removes the key locally and re-renders. In demo mode
        /// only the local removal happens.
        /// </summary>
        void AvatarOptions()
        {
            Window w = new()
            {
                Title = "감정 / 타이핑 캐릭터",
                Width = 470,
                Height = 480,
                Owner = this,
                Topmost = true,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            StackPanel p = new() { Margin = new(18) };
            w.Content = new ScrollViewer { Content = p };
            p.Children.Add(new TextBlock
            {
                Text = "각 상태의 PNG/GIF 또는 영상을 선택하세요 (파일당10MB). 타이핑 이미지가 우선이며, 말할 때 감정 이미지가 적용됩니다. 미등록 상태는 기본 캐릭터를 사용합니다.",
                TextWrapping = TextWrapping.Wrap
            });
            // The first item of each pair is the key checked in AvatarVariants and sent as "kind".
            // The second is the visible label.
            foreach ((string key, string label) pair in new[]
            {
                ("typing", "타이핑"), ("neutral", "기본 말하기"), ("happy", "웃음"),
                ("sad", "슬픔"), ("angry", "화남"), ("surprised", "놀람")
            })
            {
                StackPanel row = new() { Orientation = Orientation.Horizontal };
                TextBlock state = new()
                {
                    Width = 160,
                    Text = pair.label + (RoomMe.AvatarVariants.ContainsKey(pair.key) ? " · 등록됨" : " · 미등록"),
                    VerticalAlignment = VerticalAlignment.Center
                };
                row.Children.Add(state);
                // The handlers capture this iteration's pair and state, so each button updates
                // only its own row's label.
                row.Children.Add(Button("업로드", async (_, _) =>
                {
                    await UploadAvatar(pair.key);
                    // The label is recomputed from AvatarVariants rather than set to registered,
                    // so it reflects whatever UploadAvatar left in the dictionary.
                    state.Text = pair.label + (RoomMe.AvatarVariants.ContainsKey(pair.key) ? " · 등록됨" : " · 미등록");
                }));
                row.Children.Add(Button("기본으로", async (_, _) =>
                {
                    try
                    {
                        if (!demo)
                        {
                            // With CharacterId "abc" the request goes to
                            // /api/characters/abc/asset, and with an empty CharacterId it goes to
                            // /api/avatar-variant. A null image is sent for the state's kind.
                            await Post(RoomMe.CharacterId.Length > 0 ? $"/api/characters/{RoomMe.CharacterId}/asset" : "/api/avatar-variant", new { kind = pair.key, image = (string?)null });
                            await Refresh();
                        }
                        // Reached only after Post and Refresh succeed, or in demo mode. A thrown
                        // exception skips the local removal and only shows the message.
                        RoomMe.AvatarVariants.Remove(pair.key);
                        state.Text = pair.label + " · 미등록";
                        lastRender = "";
                        Render();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }));
                p.Children.Add(row);
            }
            // The title comparison is against this window's own title, set above, so the second
            // argument here evaluates to false.
            Floating.Prepare(w, w.Title == "이세계톡 · 로그인");
            w.ShowDialog();
        }

        /// <summary>
        /// Uses its own client with redirects disabled and a two-minute timeout instead of the
        /// shared http client, and is cancelled by lifetime. A non-success status becomes an
        /// exception whose message is the server's "error" string when present. Unlike Post, it
        /// does not check demo.
        /// </summary>
        async Task PostMedia(string path, object body)
        {
            using HttpClient upload = new(new HttpClientHandler { AllowAutoRedirect = false })
            {
                Timeout = TimeSpan.FromMinutes(2)
            };
            // Copies the shared client's current Authorization header at call time, so the upload
            // is sent with the same credentials.
            upload.DefaultRequestHeaders.Authorization = http.DefaultRequestHeaders.Authorization;
            using HttpResponseMessage response = await upload.PostAsJsonAsync(server + path, body, lifetime.Token);
            if (!response.IsSuccessStatusCode)
            {
                // The upload-failure message is the fallback when the body is not JSON or has no
                // "error" property.
                string reason = "캐릭터 업로드 요청에 실패했습니다.";
                try { using JsonDocument error = JsonDocument.Parse(await response.Content.ReadAsStringAsync()); if (error.RootElement.TryGetProperty("error", out JsonElement e)) reason = e.GetString() ?? reason; } catch (JsonException) { }
                throw new Exception(reason);
            }
        }

        /// <summary>
        /// Callers see every failure as an exception. Demo mode always throws before any request is
        /// made. A non-success response throws with the server's "error" text if it has one,
        /// otherwise with the numeric status.
        /// </summary>
        async Task Post(string path, object body)
        {
            if (demo) throw new("실제 기능을 사용하려면 서버에 로그인하세요.");
            using HttpResponseMessage response = await http.PostAsJsonAsync(server + path, body);
            if (!response.IsSuccessStatusCode)
            {
                // The fallback message embeds the status, e.g. a 403 response yields "(403)" in
                // the text.
                string reason = $"요청을 처리하지 못했습니다 ({(int)response.StatusCode}).";
                // Any failure while reading or parsing the body is swallowed, so the status-based
                // message is kept.
                try { using JsonDocument d = JsonDocument.Parse(await response.Content.ReadAsStringAsync()); if (d.RootElement.TryGetProperty("error", out JsonElement e)) reason = e.GetString() ?? reason; } catch { }
                throw new(reason);
            }
        }

        /// <summary>
        /// Runs the server action. lastRender is reset only on success, and any exception is shown
        /// to the user instead of propagating.
        /// </summary>
        async Task Action(Func<Task> action)
        {
            try { await action(); lastRender = ""; }
            catch (Exception ex) { MessageBox.Show(ex.Message, "이세계톡"); }
        }

        /// <summary>
        /// Does nothing when no room is open or the input is empty or whitespace. The room id and
        /// text are captured before the input is cleared and before any await.
        /// </summary>
        async Task SendNew()
        {
            if (Current is null || string.IsNullOrWhiteSpace(input.Text)) return;
            string rid = selected!;
            string text = input.Text;
            // Indexed by emotion.SelectedIndex, so the combo's item order must match: index 0
            // sends "auto", index 1 "happy", and so on.
            string[] emotions = { "auto", "happy", "sad", "angry", "surprised", "neutral" };
            // A fresh clientId is made per send. SendPending reuses this same body on every retry,
            // so retries carry the same clientId.
            object body = new { clientId = Guid.NewGuid().ToString(), text, emotion = emotions[emotion.SelectedIndex], draft = "normal" };
            input.Clear();
            // In demo mode the message is only added locally, with Id and ClientId both set to the
            // clientId and "auto" shown as "happy"; following is set before Render.
            if (demo) { Message m = new() { Id = ((dynamic)body).clientId, ClientId = ((dynamic)body).clientId, UserId = snapshot.Me.Id, Name = snapshot.Me.Name, Text = text, At = Clock, Emotion = ((dynamic)body).emotion == "auto" ? "happy" : ((dynamic)body).emotion }; Current.Messages.Add(m); Current.At = m.At; lastRender = ""; following = true; Render(); return; }
            await SendPending(rid, body, text, null);
        }

        /// <summary>
        /// A previous value of null marks a first attempt and non-null marks a retry from that
        /// failure row. On success the retry row is removed, following is set, lastRender is reset
        /// and the view is refreshed.
        /// </summary>
        async Task SendPending(string rid, object body, string text, StackPanel? previous)
        {
            try { await Post($"/api/rooms/{rid}/messages", body); if (previous is not null) failed.Children.Remove(previous); following = true; lastRender = ""; await Refresh(); }
            catch (Exception ex)
            {
                // A failed retry only shows the error. Its row stays in the failed panel so the
                // user can try again.
                if (previous is not null) { MessageBox.Show(ex.Message, "재전송 실패"); return; }
                StackPanel line = new() { Orientation = Orientation.Horizontal };
                // The preview holds at most 18 characters. A 30-character text shows its first 18,
                // and a 5-character text shows all 5.
                line.Children.Add(new TextBlock { Text = "전송 확인 실패: " + text[..Math.Min(18, text.Length)] + "\n" + ex.Message, TextWrapping = TextWrapping.Wrap, MaxWidth = 230, Foreground = Brushes.Firebrick, VerticalAlignment = VerticalAlignment.Center });
                line.Children.Add(Button("재시도", async (_, _) => await SendPending(rid, body, text, line)));
                // Cancel only removes the row locally. As its message says, it does not undo a
                // message the server may already have stored.
                line.Children.Add(Button("전송 취소", (_, _) => { failed.Children.Remove(line); MessageBox.Show("재시도를 취소했습니다. 연결 오류로 서버에 이미 도착한 메시지는 삭제되지 않습니다."); }));
                failed.Children.Add(line);
            }
        }

        /// <summary>
        /// Posts a read mark only while the window is active, the mouse is over the chat panel and
        /// the view is following new messages. It also needs the room to have unread messages and
        /// at least one message, whose id is sent.
        /// </summary>
        async Task MarkRead()
        {
            if (demo || Current is null || !IsActive || !chatPanel.IsMouseOver || !following) return;
            Message? last = Current.Messages.LastOrDefault();
            if (last != null && Current.Unread > 0) await Post($"/api/rooms/{Current.Id}/read", new { messageId = last.Id });
        }

        /// <summary>
        /// Returns the box text when Confirm is clicked, since setting DialogResult closes the
        /// dialog with true. Any other close returns null. An empty confirmed box returns "".
        /// </summary>
        string? Ask(string title, string hint, string initial = "")
        {
            TextBox box = new() { Text = initial, Margin = new(0, 8, 0, 8) };
            Window w = new()
            {
                Title = title,
                Width = 420,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this,
                Topmost = true
            };
            StackPanel p = new() { Margin = new(15) }; p.Children.Add(new TextBlock { Text = hint, TextWrapping = TextWrapping.Wrap }); p.Children.Add(box); p.Children.Add(Button("확인", (_, _) => w.DialogResult = true)); w.Content = p;
            Floating.Prepare(w, false);
            return w.ShowDialog() == true ? box.Text : null;
        }

        async Task Report(string target, string message)
        {
            // A cancelled dialog or blank reason sends nothing. Server errors are shown through
            // Action.
            string? reason = Ask("신고", "신고 사유를 입력하세요.");
            if (!string.IsNullOrWhiteSpace(reason)) await Action(() => Post("/api/reports", new { targetId = target, messageId = message, reason = reason }));
        }

        /// <summary>
        /// Builds the main menu. Most buttons route to handler methods on a MenuScope that holds
        /// this window and the menu window, or on per-item entry objects that point back to it.
        /// </summary>
        void Menu(string section = "채팅방")
        {
            Window w = new()
            {
                Title = "이세계톡 · 메뉴",
                Width = 480,
                Height = 620,
                Owner = this,
                Topmost = true,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            MenuScope menu = new() { lounge = this, w = w };
            StackPanel p = new() { Margin = new(15) }; w.Content = new ScrollViewer { Content = p };
            p.Children.Add(new TextBlock { Text = "유저 닉네임 · " + snapshot.Me.Name, TextWrapping = TextWrapping.Wrap });
            p.Children.Add(Button("업데이트 확인 · 0.8.32", async (_, _) => await ClientUpdate.Check(this)));
            p.Children.Add(Button("유저 닉네임 수정", menu.EditNickname));
            // Choices are built in this order: the default entry with id "", the color presets in
            // ColorNames.Order, preset characters whose Preset is one of those colors, own custom
            // characters, then shared characters labelled by share mode. When the dialog is
            // confirmed, a create request is posted, with Mode index 0 sent as "use" and any other
            // index as "editable".
            p.Children.Add(Button("캐릭터 관리 · 최대20개", (_, _) => { List<AvatarChoice> choices = new() { new("", "기본 당근 컬러") }; foreach (string color in ColorNames.Order) choices.Add(new(color, ColorNames.Map[color])); foreach (CharacterAvatar a in snapshot.Characters.Where(a => a.Kind == "preset" && ColorNames.Order.Contains(a.Preset))) choices.Add(new(a.Id, a.Name + " 외형 따라하기")); choices.AddRange(snapshot.Characters.Where(a => a.Kind == "custom").Select(a => new AvatarChoice(a.Id, a.Name))); choices.AddRange(snapshot.SharedCharacters.Select(a => new AvatarChoice(a.Id, a.Name + (a.ShareMode == "editable" ? " (편집 공유)" : " (사용만 공유)")))); CharacterDialog dialog = new() { Owner = this }; dialog.Load(Current != null && Current.AllowSharedCharacters, Current == null ? null : Current.Id, Current != null && !Current.MyCharacterOptOut, RoomMe.Name, RoomMe.Bio, RoomMe.Emotion, RoomMe.AvatarVariants.Count, false, choices); Floating.Prepare(dialog, false); if (dialog.ShowDialog() == true) Option(() => Post("/api/characters", new { type = "create", name = dialog.Name.Text, bio = dialog.Bio.Text, emotion = EmotionValue(dialog.Emotion), avatar = dialog.Avatar!.SelectedValue, roomId = Current?.Id, shareToRoom = dialog.ShareRoom!.IsChecked == true, shareMode = dialog.Mode!.SelectedIndex == 0 ? "use" : "editable", myOptOut = dialog.OptOut!.IsChecked == true })); }));
            p.Children.Add(Button("환경설정 · 로그창", (_, _) => DisplayOptions()));
            p.Children.Add(Button("감정표현 단축키 설정", (_, _) => EmotionShortcutOptions()));
            p.Children.Add(Button("감정 / 타이핑 이미지 등록", (_, _) => AvatarOptions()));
            p.Children.Add(Button("친구 요청", menu.RequestFriend));
            // One accept button is added for each pending friend request, each bound to its own
            // RequestEntry.
            foreach (Member request in snapshot.Requests) p.Children.Add(Button(request.Name + " · 친구 요청 수락", new RequestEntry { request = request, owner = menu }.Accept));
            p.Children.Add(Button("현재 방 공개 / 비공개 설정", menu.OpenRoomOptions));
            p.Children.Add(Button("단체방 만들기", menu.NewGroup));
            foreach (Member item in snapshot.Friends)
            {
                StackPanel row = new() { Orientation = Orientation.Horizontal };
                FriendEntry entry = new() { friend = item, owner = menu };
                row.Children.Add(new TextBlock { Text = item.Name, Width = 90, VerticalAlignment = VerticalAlignment.Center });
                row.Children.Add(Button("개인 대화", entry.StartChat));
                Button invite = Button("현재 방 초대", entry.Invite);
                // Invite is enabled only while a group room, one that is not direct, is open. The
                // tooltip is set either way.
                invite.IsEnabled = Current != null && !Current.Direct;
                invite.ToolTip = "단체 채팅방을 연 뒤 친구를 초대하세요."; row.Children.Add(invite); p.Children.Add(row);
            }
            p.Children.Add(new Separator());
            // Rooms are listed newest first by At, each showing its unread count.
            foreach (Room item in snapshot.Rooms.OrderByDescending(r => r.At)) p.Children.Add(Button(item.Title + " · 안 읽음 " + item.Unread, new RoomEntry { room = item, owner = menu }.Open));
            p.Children.Add(Button("현재 방 퇴장", menu.LeaveRoom));
            Button alwaysOnTop = Button("", (_, _) => { });
            // The handler is attached after the button is created so that it can update the
            // button's own label.
            menu.alwaysOnTop = alwaysOnTop;
            alwaysOnTop.Click += menu.ToggleAlwaysOnTop;
            // UpdateAlwaysOnTop runs once before the menu is shown, so the empty placeholder label
            // is replaced before the user sees it.
            menu.UpdateAlwaysOnTop(); p.Children.Add(alwaysOnTop);
            p.Children.Add(Button("로그아웃", menu.Logout));
            // Closing the window cancels lifetime, which also stops the event listener and any
            // uploads that use its token.
            p.Children.Add(Button("프로그램 종료", menu.Quit));
            ArrangeMenu(w, p, section);
            Floating.Prepare(w, w.Title == "이세계톡 · 로그인");
            w.ShowDialog();
        }

        /// <summary>
        /// Keeps one event socket open while the lifetime is not cancelled, demo is off and the
        /// token still equals sessionToken. A login change therefore ends the loop after the
        /// current socket. Any failure other than cancellation is ignored, and a new connection is
        /// tried after a three-second wait.
        /// </summary>
        async Task Listen(string sessionToken)
        {
            while (!lifetime.IsCancellationRequested && !demo && token == sessionToken)
            {
                try
                {
                    using ClientWebSocket socket = new();
                    socket.Options.SetRequestHeader("Authorization", "Bearer " + sessionToken);
                    UriBuilder builder = new(server + "/events") { Scheme = server.StartsWith("https") ? "wss" : "ws" };
                    await socket.ConnectAsync(builder.Uri, lifetime.Token);
                    await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { protocol = "json", version = 1 }) + "\u001e")), WebSocketMessageType.Text, true, lifetime.Token);
                    byte[] buffer = new byte[8192];
                    while (socket.State == WebSocketState.Open && !demo && token == sessionToken)
                    {
                        WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), lifetime.Token);
                        if (result.MessageType == WebSocketMessageType.Close) break;
                        // Each receive is decoded on its own from at most 8192 bytes and checked
                        // only by substring.
                        string notice = Encoding.UTF8.GetString(buffer, 0, result.Count);
                        // A notice containing "changed" triggers Refresh on the UI thread. The
                        // loop waits for it before reading further.
                        if (notice.Contains("changed")) await Dispatcher.InvokeAsync(async () => await Refresh());
                        // Notices containing "\"type\":6" get an immediate {type:6} reply on the
                        // same socket.
                        if (notice.Contains("\"type\":6")) await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { type = 6 }) + "\u001e")), WebSocketMessageType.Text, true, lifetime.Token);
                    }
                }
                catch (OperationCanceledException) { break; }
                catch { }
                // A cancelled wait ends the loop, just as a cancelled connect or receive does
                // above.
                try { await Task.Delay(3000, lifetime.Token); } catch { break; }
            }
        }
    }
}
