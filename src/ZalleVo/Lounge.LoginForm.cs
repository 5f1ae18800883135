/*
 * Holds the controls and state of the login and sign-up window, and the handlers that window's
 * controls call. The window itself is built elsewhere, and field appends each labelled input to
 * stack. The registering flag is the shared state: ToggleMode flips it and updates the visible
 * texts to match, while the submit button and the Enter key both pass it to Connect to choose
 * between logging in and signing up.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZalleVo;

public partial class Lounge
{
    private sealed partial class LoginForm
    {
        public StackPanel stack = null!;
        public Window w = null!;
        public Border shell = null!;
        public Lounge lounge = null!;
        /// <summary>
        /// True while the form is in sign-up mode; ToggleMode changes it and every submit path
        /// reads it.
        /// </summary>
        public bool registering;
        public TextBox name = null!;
        public UIElement nameLabel = null!;
        public Button submit = null!;
        public Button switchMode = null!;
        public TextBlock heading = null!;
        public bool connecting;
        public TextBox url = null!;
        public TextBox email = null!;
        public PasswordBox password = null!;
        public CheckBox remember = null!;

        /// <summary>
        /// Appends a bold label and then its text box to the end of stack, so the order of calls
        /// decides the order of fields on screen.
        /// </summary>
        internal TextBox field(string label, string value = "")
        {
            stack.Children.Add(new TextBlock { Text = label, FontFamily = new FontFamily("Batang"), FontWeight = FontWeights.Bold, FontSize = 18, Margin = new Thickness(8, 0, 0, 4) });
            var text = new TextBox { Text = value, FontSize = 16, Margin = new Thickness(0, 3, 0, 14) };
            stack.Children.Add(text);
            return text;
        }
        internal void CloseWindow(object c, RoutedEventArgs e) { w.Close(); }
        /// <summary>
        /// Drags only when the press lands on the shell border itself; presses on child controls
        /// report those controls as OriginalSource and are ignored.
        /// </summary>
        internal void DragWindow(object c, System.Windows.Input.MouseButtonEventArgs e) { if (e.OriginalSource == shell) w.DragMove(); }
        internal void ClearSavedLogin(object c, RoutedEventArgs e)
        {
            // 입력을 바꾸면 해당 서버의 저장된 로그인 정보도 지웁니다.
            try { LoginSettings.Save("", lounge.server, false, null); } catch { }
        }
        internal async void SubmitClick(object c, RoutedEventArgs e) { await Connect(registering); }
        internal void ToggleMode(object c, RoutedEventArgs e)
        {
            registering = !registering;
            // The name box and its label are shown only in sign-up mode and collapsed for login,
            // so they take no space.
            name.Visibility = nameLabel.Visibility = registering ? Visibility.Visible : Visibility.Collapsed;
            submit.Content = registering ? "가입하기" : "로그인";
            switchMode.Content = registering ? "로그인으로 돌아가기" : "회원가입";
            heading.Text = registering ? "Sign Up" : "Login";
        }
        internal async void SubmitOnEnter(object c, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            // Marked handled before the await so the Enter press is not processed further by the
            // focused control.
            e.Handled = true;
            await Connect(registering);
        }
    }
}
