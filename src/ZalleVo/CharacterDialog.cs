using System.Windows;
using System.Windows.Controls;

namespace ZalleVo;

/// <summary>
/// One look a new character can take: the default, a preset colour, or a character to copy.
/// </summary>
public record AvatarChoice(string Id, string Label);

/// <summary>
/// The preset colours of the default character, in the order the menu offers them.
/// </summary>
public static class ColorNames
{
    public static readonly string[] Order = ["red", "orange", "yellow", "green", "blue", "purple", "pink", "brown", "gray", "black"];
    public static readonly Dictionary<string, string> Map = new()
    {
        ["red"] = "빨강 당근", ["orange"] = "주황 당근", ["yellow"] = "노랑 당근", ["green"] = "초록 당근", ["blue"] = "파랑 당근",
        ["purple"] = "보라 당근", ["pink"] = "분홍 당근", ["brown"] = "갈색 당근", ["gray"] = "회색 당근", ["black"] = "검정 당근",
    };
}

/// <summary>
/// The form of a new character: name, introduction, default emotion, look, and whether it is
/// shared with the open room.
/// </summary>
public class CharacterDialog : Window
{
    public new TextBox Name { get; } = new() { Margin = new Thickness(0, 4, 0, 10) };
    public TextBox Bio { get; } = new() { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 60, Margin = new Thickness(0, 4, 0, 10) };
    public ComboBox Emotion { get; } = new() { Margin = new Thickness(0, 4, 0, 10) };
    public ComboBox? Avatar { get; private set; }
    public CheckBox? ShareRoom { get; private set; }
    public ComboBox? Mode { get; private set; }
    public CheckBox? OptOut { get; private set; }

    public CharacterDialog()
    {
        Title = "캐릭터 만들기";
        Width = 420;
        SizeToContent = SizeToContent.Height;
        Topmost = true;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
    }

    /// <summary>
    /// Fills the form. Sharing can be chosen only in a room that allows shared characters; the
    /// own characters are shown in that room unless the user opted out.
    /// </summary>
    public void Load(bool allowShared, string? roomId, bool showMine, string name, string bio, string emotion, int variants, bool editing, List<AvatarChoice> choices)
    {
        Title = editing ? "캐릭터 수정" : "캐릭터 만들기";
        Name.Text = name;
        Bio.Text = bio;
        foreach (var label in Lounge.EmotionLabels) Emotion.Items.Add(label);
        Emotion.SelectedIndex = Math.Max(0, Array.IndexOf(Lounge.EmotionCodes, emotion));
        Avatar = new ComboBox { ItemsSource = choices, DisplayMemberPath = nameof(AvatarChoice.Label), SelectedValuePath = nameof(AvatarChoice.Id), SelectedIndex = 0, Margin = new Thickness(0, 4, 0, 10) };
        ShareRoom = new CheckBox { Content = "현재 방에 공유", IsEnabled = allowShared && roomId != null, Margin = new Thickness(0, 4, 0, 4) };
        Mode = new ComboBox { Items = { "사용만 공유", "편집 공유" }, SelectedIndex = 0, IsEnabled = ShareRoom.IsEnabled, Margin = new Thickness(0, 4, 0, 10) };
        OptOut = new CheckBox { Content = "이 방에서 내 캐릭터 숨기기", IsChecked = !showMine, IsEnabled = roomId != null, Margin = new Thickness(0, 4, 0, 10) };
        var ok = new Button { Content = editing ? "저장" : "만들기", Padding = new Thickness(10, 7, 10, 7), IsDefault = true };
        ok.Click += (_, _) => { if (!string.IsNullOrWhiteSpace(Name.Text)) DialogResult = true; };
        Content = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = new StackPanel
            {
                Margin = new Thickness(18),
                Children =
                {
                    new TextBlock { Text = "캐릭터 이름 (유저 닉네임과 별도)" }, Name,
                    new TextBlock { Text = "소개" }, Bio,
                    new TextBlock { Text = "기본 감정" }, Emotion,
                    new TextBlock { Text = "외형" + (variants > 0 ? $" · 등록된 감정 이미지 {variants}개" : "") }, Avatar,
                    ShareRoom, Mode, OptOut, ok,
                }
            }
        };
    }
}
