/*
 * Nested helper classes give Lounge's WPF event handlers the state they need. Each one holds a
 * reference back to its owning Lounge and calls into it. They cover the display-settings dialog, a
 * recent-message test, and sizing, dragging and following for the separate log window. They also
 * build the character list, grow the main window to fit the stage, and join or leave rooms. Room
 * and character actions all run the same way: POST to the server, await Refresh so the snapshot is
 * current, then rebuild the affected UI from it.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using WindowsControls = System.Windows.Controls;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Text.Json;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace ZalleVo;

public partial class Lounge : Window
{
    sealed partial class DisplaySettingsScope
    {
        internal void ResetDisplay(object c, RoutedEventArgs e)
        {
            // Puts the sliders back to their defaults: scale 2, and both offsets and all four edge
            // values 0. Nothing reaches lounge.display until SaveDisplay runs.
            scale.Value = 2; offsetX.Value = offset.Value = 0;
            top.Value = bottom.Value = left.Value = right.Value = 0;
        }

        internal void SaveDisplay(object c, RoutedEventArgs e)
        {
            lounge.display.RoomScale = scale.Value; lounge.display.PeerOffsetY = offset.Value;
            // The values are written into lounge.display before ApplyDisplay, so the window is
            // redrawn from the stored settings rather than from the sliders.
            lounge.display.PeerOffsetX=offsetX.Value;lounge.display.PeerExposure = exposure();lounge.ApplyDisplay(window);
        }

        internal void CloseWindow(object c,RoutedEventArgs e)
        {
            window.Close();
        }
    }

    sealed class RecentMessageFilter
    {
        public Member member;

        public Lounge.DisplaySettingsScope scope;

        internal bool IsRecent(Message msg)
        {
            // Recent means sent by this member, under no character or under the member's current
            // character, and less than 5 minutes old by the lounge clock. A message 4.9 minutes
            // old counts; one exactly 5 minutes old does not.
            if (msg.UserId == member.Id && (msg.CharacterId.Length==0||msg.CharacterId==member.CharacterId)) return (scope.lounge.Clock - msg.At).TotalMinutes < 5;
            return false;
        }
    }

    sealed class LogWindowScope
    {
        public Lounge owner;

        public Grid host;

        internal void AddResizeThumb(int x, int y, System.Windows.Input.Cursor cursor)
        {
            // Only the sign of x and y matters. A zero axis stretches the thumb along that edge
            // (NaN size), and a nonzero axis gives an 8 px strip on the left/top or right/bottom.
            // For example, x=-1 and y=0 gives a left-edge strip with 8 px top and bottom margins,
            // which keeps it clear of the corner thumbs.
            Thumb thumb = new Thumb { Width = x == 0 ? double.NaN : 8, Height = y == 0 ? double.NaN : 8, HorizontalAlignment = x < 0 ? System.Windows.HorizontalAlignment.Left : x > 0 ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Stretch, VerticalAlignment = y < 0 ? System.Windows.VerticalAlignment.Top : y > 0 ? System.Windows.VerticalAlignment.Bottom : System.Windows.VerticalAlignment.Stretch, Cursor = cursor, Margin = x == 0 ? new System.Windows.Thickness(8, 0, 8, 0) : y == 0 ? new System.Windows.Thickness(0, 8, 0, 8) : new System.Windows.Thickness(0), ToolTip = "로그창 크기 조절" };
            // A transparent Border keeps the thumb invisible while still hit-testable.
            thumb.Template = (ControlTemplate)XamlReader.Parse("<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='Thumb'><Border Background='Transparent'/></ControlTemplate>");
            thumb.DragDelta += new DragDeltaEventHandler(delegate(object sender, DragDeltaEventArgs delta)
            {
                Window w = owner.logWindow;
                System.Windows.Rect work = System.Windows.SystemParameters.WorkArea;
                if (x != 0)
                {
                    // Multiplying by x makes dragging a left edge outward, which is a negative
                    // change, grow the width. The Math.Max keeps the upper bound at least 356 on a
                    // very small work area. Example: width 400, x=-1, change -20 gives 420.
                    double width = Math.Clamp(w.Width + x * delta.HorizontalChange, 356, Math.Max(356, work.Width));
                    // For the left edge, Left moves by the growth so the right edge stays fixed.
                    // The 400 to 420 case moves Left by -20.
                    if (x < 0) w.Left -= width - w.Width;
                    w.Width = width;
                }
                if (y != 0)
                {
                    // Same rule vertically, with a 236 px minimum. Top shifts so the bottom edge
                    // stays put.
                    double height = Math.Clamp(w.Height + y * delta.VerticalChange, 236, Math.Max(236, work.Height));
                    if (y < 0) w.Top -= height - w.Height;
                    w.Height = height;
                }
                // Bounds are remembered on every delta, but SaveLogBounds runs only once, when the
                // drag completes.
                owner.RememberLogBounds();
            });
            thumb.DragCompleted += new DragCompletedEventHandler(ResizeCompleted);
            host.Children.Add(thumb);
        }

        internal void ResizeCompleted(object c, DragCompletedEventArgs e)
        {
            owner.SaveLogBounds();
        }

        internal void FitLogHeight(object c, RoutedEventArgs e)
        {
            // extra is the window chrome outside the scroller. The target height is the stored log
            // height plus that chrome, capped at the work-area height.
            double extra = owner.logWindow.ActualHeight - owner.scroller.ActualHeight;
            owner.logWindow.Height = Math.Min(System.Windows.SystemParameters.WorkArea.Height, owner.display.LogHeight + extra);
        }

        internal void LogSizeChanged(object sender, SizeChangedEventArgs size)
        {
            // The chat panel stays 36 px narrower than the log window and never narrower than 320.
            owner.chatPanel.Width = Math.Max(320, owner.logWindow.Width - 36);
        }

        internal void LogMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs move)
        {
            // Walks up the visual tree from the clicked element. The walk stops at a non-Visual,
            // because VisualTreeHelper.GetParent needs a Visual. A click on any control, thumb or
            // the scroller returns early, so that control keeps the mouse instead of starting a
            // window drag.
            for (DependencyObject s = move.OriginalSource as DependencyObject; s != null; s = s is Visual ? VisualTreeHelper.GetParent(s) : null)
            {
                if (s is System.Windows.Controls.Primitives.ButtonBase || s is System.Windows.Controls.Primitives.TextBoxBase || s is System.Windows.Controls.ComboBox || s is WindowsControls.ComboBoxItem || s is System.Windows.Controls.Primitives.ScrollBar || s is Thumb || s == owner.scroller) return;
            }
            // DragMove throws InvalidOperationException when the left button is not down, and that
            // case is ignored.
            try
            {
                owner.logWindow.DragMove();
                owner.SaveLogBounds();
                move.Handled = true;
            }
            catch (InvalidOperationException) { }
        }

        internal void LogClosing(object sender,System.ComponentModel.CancelEventArgs cancel)
        {
            // Unless logClosing is set, closing only hides the window so it can be shown again. A
            // real close requires setting logClosing first.
            if (!owner.logClosing) { cancel.Cancel = true; owner.logWindow.Hide(); }
        }

        internal void OwnerLocationChanged(object s, EventArgs e)
        {
            if (!owner.logPositioned || owner.homeMode || owner.logWindow == null) return;
            // The log window moves by however far the owner moved since the last recorded
            // position. Owner Left going from 100 to 130 shifts the log window 30 right. The new
            // position is then recorded.
            owner.logWindow.Left += owner.Left - owner.logOwnerLeft; owner.logWindow.Top += owner.Top - owner.logOwnerTop;
            owner.logOwnerLeft = owner.Left; owner.logOwnerTop = owner.Top;
        }

        internal void OwnerStateChanged(object sender, EventArgs e)
        {
            if (owner.logWindow == null) return;
            // The log window hides when the owner minimizes. It reappears only outside home mode
            // and while the owner is visible.
            if (owner.WindowState == WindowState.Minimized) owner.logWindow.Hide();
            else if (!owner.homeMode && owner.IsVisible) owner.logWindow.Show();
        }
    }

    sealed class CharacterListScope
    {
        public StackPanel list;

        public Lounge owner;

        internal void Fill()
        {
            // The list is rebuilt from the current snapshot on every call, so callers must Refresh
            // first for server changes to show.
            list.Children.Clear();
            foreach (CharacterProfile character in owner.snapshot.Characters)
            {
                CharacterItemScope item = new CharacterItemScope { listScope = this, character = character };
                StackPanel panel = new StackPanel { Margin = new System.Windows.Thickness(0, 5, 0, 8), Tag = "character:" + item.character.Id };
                // The character whose Id matches RoomMe.CharacterId gets a selected suffix.
                panel.Children.Add(new TextBlock { Text = item.character.Name + (item.character.Id == owner.RoomMe.CharacterId ? " · 선택됨" : ""), FontWeight = System.Windows.FontWeights.Bold });
                StackPanel buttons = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                buttons.Children.Add(Lounge.Button("선택", item.SelectCharacter));
                buttons.Children.Add(Lounge.Button("이름 / 이미지", item.EditCharacter));
                buttons.Children.Add(Lounge.Button("배율 / 위치 / 노출 영역", item.EditDisplayOptions));
                panel.Children.Add(buttons);
                list.Children.Add(panel);
            }
        }

        internal async void AddCharacter(object sender, RoutedEventArgs e)
        {
            // The 20-character cap is checked locally before asking for a name.
            if (owner.snapshot.Characters.Count >= 20)
            {
                MessageBox.Show("최대20개의 캐릭터를 사용할 수 있습니다.");
                return;
            }
            string name = owner.Ask("캐릭터 생성", "캐릭터 이름 (유저 닉네임과 별도)", "");
            if (string.IsNullOrWhiteSpace(name)) return;
            // The method is async void, so failures must be caught here and shown, or they would
            // escape the handler. The list is refilled only after Refresh has updated the
            // snapshot.
            try { await owner.Post("/api/characters", new { name }); await owner.Refresh(); Fill(); }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
    }

    sealed class CharacterItemScope
    {
        public CharacterProfile character;

        public Lounge.CharacterListScope listScope;

        internal async void SelectCharacter(object sender, RoutedEventArgs e)
        {
            // With no current room the default character is set; otherwise the character for that
            // room. lastRender is emptied before Render, and the list is refilled last so the
            // selected marker moves.
            try { await this.listScope.owner.Post(this.listScope.owner.Current == null ? "/api/characters/default" : "/api/rooms/" + this.listScope.owner.Current.Id + "/character", new { characterId = this.character.Id }); await this.listScope.owner.Refresh(); this.listScope.owner.lastRender = ""; this.listScope.owner.Render(); this.listScope.Fill(); }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        internal void EditCharacter(object sender, RoutedEventArgs e)
        {
            // Fill is passed as the callback so the list is rebuilt after the edit.
            listScope.owner.EditCharacter(character, this.listScope.Fill);
        }

        internal void EditDisplayOptions(object sender, RoutedEventArgs e)
        {
            listScope.owner.CharacterDisplayOptions(character);
        }
    }

    sealed class StageScope
    {
        public Grid stage;

        public StackPanel self;

        public StackPanel current;

        public Lounge owner;

        internal void FitStage(object sender, EventArgs e)
        {
            if (this.owner.homeMode || !this.owner.IsVisible) return;
            // The needed height is the largest of the stage's actual and desired heights and
            // self's desired height, plus the vertical margins of root and current. The window
            // grows only when this exceeds its height by more than 0.5 px, and it never shrinks
            // here.
            double needed = Math.Max(stage.ActualHeight, Math.Max(stage.DesiredSize.Height, self.DesiredSize.Height)) + this.owner.root.Margin.Top + this.owner.root.Margin.Bottom + current.Margin.Top + current.Margin.Bottom;
            if (needed > this.owner.Height + .5)
            {
                double delta = needed - this.owner.Height;
                this.owner.Height = needed;
                this.owner.chatHeight = this.owner.Height;
                // The window grows upward: Top drops by the growth but not above the work area.
                // Height 600 to 650 with Top 100 gives Top 50.
                this.owner.Top = Math.Max(System.Windows.SystemParameters.WorkArea.Top, this.owner.Top - delta);
            }
            // Width needs self's desired width plus 180 px plus the horizontal margins, and again
            // only grows.
            double width = self.DesiredSize.Width + 180 + this.owner.root.Margin.Left + this.owner.root.Margin.Right + current.Margin.Left + current.Margin.Right;
            if (width > this.owner.Width + .5) { this.owner.Width = width; this.owner.chatWidth = this.owner.Width; }
            double desired = Math.Max(410, this.owner.root.ActualWidth - current.Margin.Left - current.Margin.Right);
            // The NaN check catches an unset (auto) width; otherwise the stage is resized only on
            // a change above 0.5 px, with a floor of 410.
            if (Math.Abs(this.stage.Width - desired) > .5 || double.IsNaN(this.stage.Width)) this.stage.Width = desired;
            this.owner.ShowLogWindow(this.stage.ActualHeight);
        }
    }

    sealed class JoinedRoomScope
    {
        public Room room;

        public Lounge owner;

        public System.Func<Task> leaveAction;

        internal void EnterRoom(object sender, RoutedEventArgs e)
        {
            owner.Select(room.Id);
        }

        internal async void LeaveRoom(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("이 채팅방에서 퇴장할까요?", room.Title, MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            // The delegate is created once and cached in leaveAction, then handed to owner.Action.
            await owner.Action(leaveAction ??= Leave);
        }

        internal async Task Leave()
        {
            await owner.Post("/api/rooms/" + room.Id + "/leave", new { });
            // lastRoomList is cleared before RenderHome redraws the home list from the refreshed
            // snapshot.
            await owner.Refresh(); owner.lastRoomList=""; owner.RenderHome();
        }
    }

    sealed partial class OpenRoomScope
    {
        public OpenRoom room;

        public Lounge owner;

        public System.Func<Room, bool> matchRoom;

        public System.Func<Task> joinAction;

        internal async void JoinRoom(object sender, RoutedEventArgs e)
        {
            // Private rooms are refused before any request is sent.
            if (!room.IsPublic)
            {
                MessageBox.Show("비공개 채팅방입니다. 참여자의 초대를 받아야 입장할 수 있습니다.", room.Title);
                return;
            }
            if (MessageBox.Show("이 공개 채팅방에 참여할까요?", room.Title, MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            await owner.Action(joinAction ??= Join);
        }

        internal async Task Join()
        {
            await owner.Post("/api/rooms/" + room.Id + "/join", new { });
            await owner.Refresh(); owner.lastRoomList="";
            // The room opens only if the refreshed snapshot lists it. Otherwise the home list is
            // redrawn. matchRoom is cached the same way as joinAction.
            if (owner.snapshot.Rooms.Any(matchRoom ??= IsSameRoom)) owner.Select(room.Id); else owner.RenderHome();
        }

        internal bool IsSameRoom(Room r)
        {
            return r.Id == room.Id;
        }
    }
}
