/*
 * Builds the chat window from the current snapshot: the title, the message log, the peer and self
 * character actors, and a strip of recent-room cards. It also uploads avatar media. Render builds
 * a string key for each area by serializing what that area depends on, and rebuilds the area only
 * when the key differs from its cached copy (lastRender, lastLog, lastActors, lastSelfActor,
 * lastSummaries). Clearing those caches to empty forces a rebuild. CreateActor combines an avatar
 * with an optional speech balloon. UploadAvatar reads or converts a file, base64-encodes it, then
 * posts it or stores it locally in demo mode before re-rendering.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;
using System.Windows.Media.Animation;
namespace ZalleVo;
public partial class Lounge : Window
{
 /// <summary>
 /// In home mode the chat rendering below is skipped. When lastRender is empty, the home caches are
 /// reset and lastRender becomes "home", so the reset happens only once until something clears
 /// lastRender again.
 /// </summary>
 void Render(){if(homeMode){if(lastRender.Length==0){lastHomeAvatar="";lastRoomList="";lastRender="home";}RenderHome();return;}
  // With no current room, the room with the latest At is selected. If there are no rooms, selected
  // becomes null and room stays null, which drives the empty-state branches below.
  if(Current is null)selected=snapshot.Rooms.OrderByDescending(r=>r.At).FirstOrDefault()?.Id; var room=Current;
  // The typing flag and chosen emotion are copied onto both Me and RoomMe before any key is built,
  // so a change to either one alters the keys below.
  snapshot.Me.Typing=RoomMe.Typing=InputTyping;RoomMe.LocalEmotion=SelectedEmotion();
  title.Text=room is null?"친구를 추가하고 방을 만들어 주세요":$"{room.Title} · 총 {room.Members.Count}명";
  var typing=room?.Members.Count(m=>!ReferenceEquals(m,snapshot.Me)&&m.Typing)??0;
  // Self is excluded from the count. The text is appended to the title set above, on every
  // Render, and only when at least one other member is typing.
  if(typing>0)title.Text+=$" · 외 {typing}명 입력 중 ···";
  // The ids are sorted before joining so the key does not depend on the order Visible returns. For
  // example, {b, a} becomes "a|b".
  var bubbles=BubbleMessages.Visible(room,snapshot.Me.Id,Clock);
  var bubbleKey=string.Join("|",bubbles.OrderBy(id=>id));

  // The frame key combines the snapshot JSON, the selected id, per-member identity strings, the
  // visible bubble ids and the typing flags. When nothing has changed, Render stops on the next
  // line. Because bubbleKey depends on Clock, a balloon expiring changes the key even when no data
  // changed.
  var frame=JsonSerializer.Serialize(new{Me=new{snapshot.Me.Id,snapshot.Me.Name,snapshot.Me.AvatarRevision},Rooms=snapshot.Rooms.Select(room=>new{room.Id,room.Title,room.At,room.Unread,room.Messages,Members=room.Members.Select(m=>new{m.Id,m.Name,m.CharacterId,m.AvatarRevision,HasAvatar=m.Avatar!=null,Variants=m.AvatarVariants.Keys.OrderBy(k=>k).ToArray(),m.Typing,m.LastActivity})}),Friends=snapshot.Friends.Select(m=>new{m.Id,m.Name,m.Blocked}),Requests=snapshot.Requests.Select(m=>new{m.Id,m.Name})})+selected+string.Join("|",snapshot.Rooms.SelectMany(r=>r.Members.Select(m=>$"{m.Id}{m.CharacterId}{m.CharacterName}{m.Name}{m.AvatarRevision}{m.Avatar is not null}{string.Join('|',m.AvatarVariants.Keys.OrderBy(k=>k))}")))+bubbleKey+string.Join("|",room?.Members.Select(m=>m.Typing)??Array.Empty<bool>());
  if(frame==lastRender)return;lastRender=frame;
  // The log is rebuilt only when the selected room or its messages change. The scroll offset is
  // saved before clearing so a reader who has scrolled up stays in place. renderBusy stays true
  // until the scroll position has been restored.
  var log=selected+JsonSerializer.Serialize(room?.Messages);if(log!=lastLog){lastLog=log;var offset=scroller.VerticalOffset;renderBusy=true;logs.Children.Clear();
   if(room is not null)foreach(var m in room.Messages){ if(m.System)logs.Children.Add(new TextBlock{Text=m.Text,TextWrapping=TextWrapping.Wrap,TextAlignment=TextAlignment.Center,Foreground=Theme.Muted,FontSize=11,Margin=new(8,9,8,9)});
   else{bool mine=m.UserId==snapshot.Me.Id;
     var name=new TextBlock{TextWrapping=TextWrapping.Wrap,Foreground=Theme.Ink,FontSize=13,MaxWidth=320};
     // A name of the form CharacterName + "[" + owner + "]" is split. For example, CharacterName
     // "Cat" and Name "Cat[abc]" give owner "abc". Otherwise owner is empty and the full Name is
     // shown.
     var showCharacter = m.CharacterName.Length>0&&m.Name.StartsWith(m.CharacterName+"[")&&m.Name.EndsWith("]");var owner=showCharacter?m.Name[(m.CharacterName.Length+1)..^1]:"";Avatar.IdentityText(name,owner.Length>0?m.CharacterName:m.Name,owner);
    name.Inlines.Add(new Run("  "+m.Text){FontWeight=FontWeights.Normal});
    // UnreadCount is evaluated twice here. The suffix appears only when the count is above zero.
    var meta=new TextBlock{Text=m.At.ToLocalTime().ToString("HH:mm")+(UnreadCount(room,m)>0?$" · 안 읽음 {UnreadCount(room,m)}":""),Foreground=Theme.Muted,FontSize=9};
    var bubbleContent=new StackPanel{Children={name,meta}};
    var bubble=new Border{Child=bubbleContent,Background=mine?Theme.Own:Theme.Soft,CornerRadius=new(8),Padding=new(11,8,11,8),Margin=new(2,4,2,4),HorizontalAlignment=mine?HorizontalAlignment.Right:HorizontalAlignment.Left};
    var menu=new ContextMenu();var report=new MenuItem{Header="메시지 신고"};report.Click+=async(_,_)=>await Report(m.UserId,m.Id);menu.Items.Add(report);
    // The block item appears only on other users' messages. After confirmation it posts the block
    // and then refreshes.
    if(!mine){var block=new MenuItem{Header="사용자 차단"};block.Click+=async(_,_)=>{if(MessageBox.Show("이 사용자를 차단하시겠습니까?","차단",MessageBoxButton.YesNo)==MessageBoxResult.Yes){await Action(()=>Post("/api/blocks",new{targetId=m.UserId}));await Refresh();}};menu.Items.Add(block);}
    bubble.ContextMenu=menu;logs.Children.Add(bubble);
   }
  }
  // UpdateLayout runs first so the extent includes the new children before scrolling. The fresh
  // indicator is visible only when the view is not following the end.
  scroller.UpdateLayout();if(following)scroller.ScrollToEnd();else scroller.ScrollToVerticalOffset(offset);renderBusy=false;fresh.Visibility=following?Visibility.Collapsed:Visibility.Visible;}
  // The actor key covers the sizing settings, the local emotion and typing state, and each
  // member's avatar-related fields. Peer and self actors are reconsidered only when it changes.
  var actorKey=selected+bubbleKey+JsonSerializer.Serialize(new{Size=CharacterSize(RoomMe),display.RoomScale,display.PeerOffsetY,display.PeerOffsetX,display.PeerExposure,display.ClipHeight,e=RoomMe.LocalEmotion,RoomMe.Typing,M=room?.Members.Select(m=>new{m.Id,m.Name,m.CharacterId,m.AvatarRevision,HasAvatar=m.Avatar is not null,Variants=m.AvatarVariants.Keys.OrderBy(k=>k).ToArray(),m.Typing,m.LastActivity,im=ReferenceEquals(m,snapshot.Me),m.CharacterName,m.UserName,m.LocalEmotion})});
  if(actorKey!=lastActors){lastActors=actorKey;
   if(room is not null){
   var candidates=PeerActivity.Select(room,snapshot.Me.Id,Clock);
   // For example, 3 candidates at RoomScale 1.2 give a base height of 106 × 1.2 = 127.2.
   var baseHeight=PeerBaseHeight(candidates.Count)*display.RoomScale;
   // Each entry carries the member id, a JSON fingerprint of everything its look depends on, a
   // timestamp and a factory. The actor is passed as a factory rather than built here.
   var facts=candidates.Select(c=>new PeerActorEntry(c.Member.Id,JsonSerializer.Serialize(new{c.Member.Name,c.Member.CharacterId,c.Member.CharacterName,c.Member.AvatarRevision,HasAvatar=c.Member.Avatar is not null,Variants=c.Member.AvatarVariants.Keys.OrderBy(k=>k).ToArray(),c.Member.Typing,Last=c.Last?.Id,baseHeight,Mode=PeerMode(c),display.PeerOffsetY,display.PeerOffsetX,display.PeerExposure}),c.At,()=>Actor(c.Member,c.Last,baseHeight,false))).ToArray();
   actors.Sync(room.Id,facts);
   // The self balloon uses the latest non-system message the user sent, either with no character
   // or with the current character.
   var last=room.Messages.LastOrDefault(x=>!x.System&&x.UserId==snapshot.Me.Id&&(x.CharacterId.Length==0||x.CharacterId==RoomMe.CharacterId));
   var selfKey=selected+JsonSerializer.Serialize(new{RoomMe.Name,RoomMe.UserName,RoomMe.CharacterId,RoomMe.CharacterName,RoomMe.AvatarRevision,RoomMe.Typing,RoomMe.LocalEmotion,HasAvatar=RoomMe.Avatar is not null,Variants=RoomMe.AvatarVariants.Keys.OrderBy(k=>k).ToArray(),Size=CharacterSize(RoomMe),MessageId=last?.Id,Text=last?.Text,Emotion=last?.Emotion,Balloon=BubbleMessages.Active(last,Clock),
     Speaking=BubbleMessages.Speaking(last,Clock)});
   // Balloon and Speaking are part of selfKey, so the self actor is rebuilt when they expire with
   // Clock, not only when the data changes.
   if(selfKey!=lastSelfActor){lastSelfActor=selfKey;selfActor.Children.Clear();selfActor.Children.Add(Actor(RoomMe,last,CharacterSize(RoomMe).SelfHeight,true));}
  }else{actors.Sync("",Array.Empty<PeerActorEntry>());selfActor.Children.Clear();lastSelfActor="";}}

  // Only rooms active in the 72 hours before Clock count toward the summary key. The display
  // settings are included because card avatar sizes depend on them.
  var summaryKey=selected+display.RoomScale+JsonSerializer.Serialize(display.PeerExposure)+display.PeerOffsetY+display.PeerOffsetX+JsonSerializer.Serialize(snapshot.Rooms.Where(x=>x.At>Clock.AddHours(-72)).Select(x=>new{x.Id,x.Title,x.At,x.Unread,last=x.Messages.LastOrDefault(),Members=x.Members.Select(m=>new{m.Id,m.Name,m.CharacterId,m.AvatarRevision,HasAvatar=m.Avatar is not null})}));
  if(summaryKey!=lastSummaries){lastSummaries=summaryKey;summaries.Children.Clear();
   // The five newest rooms are taken and then reordered oldest-first, so the newest card is added
   // last.
   foreach(var recent in snapshot.Rooms.Where(x=>x.At>Clock.AddHours(-72)).OrderByDescending(x=>x.At).Take(5).OrderBy(x=>x.At)){
    var card=new StackPanel{Orientation=Orientation.Horizontal,VerticalAlignment=VerticalAlignment.Bottom,Margin=new(3)};
    var last=recent.Messages.LastOrDefault();
    // For example, Width 1200 gives (1200 − 500) / 5 − 65 = 75. Width 1000 gives 35, which is
    // clamped up to 40.
    var body=new StackPanel{Width=Math.Clamp((Width-410-90)/5-65,40,105)};
    var titleText=new TextBlock{Text=recent.Title,Foreground=Theme.Ink,FontSize=11,TextTrimming=TextTrimming.CharacterEllipsis};
    var titleRow=new DockPanel();
    // The badge appears only when there are unread messages and caps its text at "99+".
    if(recent.Unread>0){var badge=new Border{Background=System.Windows.Media.Brushes.IndianRed,CornerRadius=new CornerRadius(8),Padding=new Thickness(4,1,4,1),Child=new TextBlock{Text=recent.Unread>99?"99+":recent.Unread.ToString(),Foreground=System.Windows.Media.Brushes.White,FontSize=9}};DockPanel.SetDock(badge,Dock.Right);titleRow.Children.Add(badge);}
    titleRow.Children.Add(titleText);body.Children.Add(titleRow);
    // Only the newest message determines its preview in a recent-history card,
    // so it shows for a short time rather than being constantly refilled.
   if(last is not null&&(Clock-last.At).TotalMinutes<2)body.Children.Add(new TextBlock{Text=last.Name+"\n"+last.Text,FontSize=11,Foreground=Theme.Ink,TextWrapping=TextWrapping.Wrap,MaxHeight=52});
   var summary=Panel(body);summary.Opacity=.65;summary.MouseEnter+=(_,_)=>summary.Opacity=1;summary.MouseLeave+=(_,_)=>summary.Opacity=.65;card.Children.Add(summary);
    // The card avatar is the sender of the last message, falling back to the room's first member
    // and then to Me.
    var member=recent.Members.FirstOrDefault(m=>m.Id==last?.UserId)??recent.Members.FirstOrDefault()??snapshot.Me;
    card.Children.Add(Avatar.Make(member,last?.Emotion??"neutral",72*display.RoomScale,true));
   // Clicking a card selects the room, follows the end of the log and clears every cache so all
   // areas rebuild.
   card.MouseLeftButtonUp+=(_,_)=>{selected=recent.Id;following=true;lastRender=lastLog=lastActors=lastSummaries=lastSelfActor="";Render();};
    summaries.Children.Add(card);}}
  if(demo)status.Text="시연 모드 · 실제 메시지는 전송되지 않습니다";
 }
 /// <summary>
 /// Two or fewer peers get 116, three get 106, four get 96, and more get 86.
 /// </summary>
 static double PeerBaseHeight(int count)=>count<=2?116:count==3?106:count==4?96:86;
 /// <summary>
 /// Sizes are keyed per server, member and character, so the same character can have different
 /// settings on different servers.
 /// </summary>
 string CharacterSizeKey(Member member)=>$"{server}/{member.Id}/{member.CharacterId}";
 CharacterDisplay CharacterSize(Member member)=>display.Character(CharacterSizeKey(member));
 FrameworkElement Actor(Member member,Message? last,double height,bool mine)=>CreateActor(member,last,height,mine);
 /// <summary>
 /// An actor is active for self, while typing, while its balloon shows, or within 60 seconds of the
 /// member's last activity.
 /// </summary>
 FrameworkElement CreateActor(Member member,Message? last,double height,bool mine,double maxImageWidth=double.PositiveInfinity){var balloon=BubbleMessages.Active(last,Clock);var active=mine||member.Typing||balloon||(Clock-member.LastActivity).TotalSeconds<60;
   // Self uses its per-character size settings. Peers share the display settings and clip at
   // 122/150 of their height. For example, height 116 clips at about 94.3.
   var character=Avatar.Make(member,last?.Emotion??"neutral",height,active,mine,BubbleMessages.Speaking(last,Clock),mine?CharacterSize(member).ClipHeight:122*height/150,mine?CharacterSize(member).OffsetY:display.PeerOffsetY,maxImageWidth,mine?CharacterSize(member).Exposure:display.PeerExposure,mine?CharacterSize(member).OffsetX:display.PeerOffsetX);
   var actor=new CharacterActor{Avatar=character,VerticalAlignment=VerticalAlignment.Bottom,Margin=new Thickness(1),ClipToBounds=true};
   // With a balloon, two auto rows are added: the balloon goes in row 0 above the character in row
   // 1.
   if(balloon){actor.RowDefinitions.Add(new RowDefinition{Height=GridLength.Auto});actor.RowDefinitions.Add(new RowDefinition{Height=GridLength.Auto});Grid.SetRow(character,1);character.HorizontalAlignment=HorizontalAlignment.Center;}actor.Children.Add(character);
   if(balloon){var speech=new TextBlock{Text=last!.Text,TextWrapping=TextWrapping.Wrap,FontSize=mine?16:13,Foreground=Theme.Ink,TextAlignment=TextAlignment.Left,HorizontalAlignment=HorizontalAlignment.Center};
    // The width is measured without constraints before MaxWidth is applied, so the bubble can size
    // to short text.
    speech.Measure(new Size(double.PositiveInfinity,double.PositiveInfinity));var width=speech.DesiredSize.Width;speech.MaxWidth=234; // fits inside 270 minus padding
    // No entry animation: the balloon appears in place the moment it is sent,
    // instead of sliding up into position 0.7 seconds later.
    var viewer=new ScrollViewer{Content=speech,HorizontalContentAlignment=HorizontalAlignment.Center,MaxHeight=160,VerticalScrollBarVisibility=ScrollBarVisibility.Auto,HorizontalScrollBarVisibility=ScrollBarVisibility.Disabled};
    // The bubble is 36 wider than the text and clamped to 120–270. For example, text 50 wide gives
    // 120, and text 300 wide gives 270.
    var bubble=new SpeechBubble{Child=viewer,Width=Math.Clamp(Math.Ceiling(width)+36,120,270),TailBelow=true,VerticalAlignment=VerticalAlignment.Top,Padding=new Thickness(18,10,18,24),Margin=new Thickness(10,0,10,8),HorizontalAlignment=HorizontalAlignment.Center};
    Grid.SetRow(bubble,0);actor.Bubble=bubble;actor.BubbleWidth=bubble.Width;actor.Children.Add(bubble);}
   return actor;}
 /// <summary>
 /// A saved UnreadReaders value takes priority. Otherwise the count is the other members minus
 /// Reads, floored at zero. For example, 4 members including the sender with Reads 1 gives 2.
 /// </summary>
 static int UnreadCount(Room room,Message message)=>message.UnreadReaders is {} saved?saved:Math.Max(0,room.Members.Count(member=>member.Id!=message.UserId)-message.Reads);
 /// <summary>
 /// Only one upload runs at a time. A second request is refused with a message.
 /// </summary>
 async Task UploadAvatar(string kind,string? characterId=null){if(mediaBusy){MessageBox.Show("기존 캐릭터 업로드가 완료된 후 다시 선택하세요.");return;}var dialog=new OpenFileDialog{Filter="캐릭터 이미지 / 영상|*.png;*.gif;*.mp4;*.avi;*.mkv;*.wmv;*.mov|PNG / GIF|*.png;*.gif|영상|*.mp4;*.avi;*.mkv;*.wmv;*.mov"};
  if(dialog.ShowDialog()!=true)return;
  // Snapshot the character and account before awaiting; a refresh replaces RoomMe.
  var cid=characterId??RoomMe.CharacterId;
  // This id is compared after the awaits to detect an account switch.
  var ownerId=snapshot.Me.Id;
  // Files over 10 MB are rejected in both modes, so a demo preview cannot show
  // a file the server will then refuse.
  if(new FileInfo(dialog.FileName).Length>10*1024*1024){MessageBox.Show("파일은10MB 이하여야 합니다.");return;}
  // mediaBusy is set only after the checks pass. The finally block clears it on every exit,
  // including a cancelled video range.
  mediaBusy=true;
  try{byte[] data;
  if(VideoImport.IsVideo(dialog.FileName)){var range=VideoSegment();if(range is null)return;status.Text="영상 변환 중 · 최초 이용 시 변환 도구를 준비합니다…";
   // Base64 grows the file by a third; never read unlimited source bytes into
   // memory before the existing 10 MB image limit can be applied.
   data=await VideoImport.Convert(dialog.FileName,range.Value.Start,range.Value.Duration);}
  else data=await File.ReadAllBytesAsync(dialog.FileName);
   // The bytes are validated before encoding, so oversized or invalid data never reaches a
   // request.
   ImageUploadLimits.Validate(data);var image=Convert.ToBase64String(data);
   if(!demo&&snapshot.Me.Id!=ownerId)throw new IOException("계정 변경으로 업로드를 취소했습니다.");
   // In demo mode nothing is posted and the image goes into the snapshot instead. In both modes
   // lastRender is cleared and Render runs afterwards.
   if(!demo){
    // A character id sends the asset to that character. Otherwise "base" goes to the avatar
    // endpoint and any other kind goes to the variant endpoint.
    if(cid.Length>0)await PostMedia($"/api/characters/{cid}/asset",new{kind,image});
    else{var path=kind=="base"?"/api/avatar":"/api/avatar-variant";object body=kind=="base"?new{image}:new{kind,image};await Post(path,body);}
    await Refresh();
   }else if(kind=="base")snapshot.Me.Avatar=image;else snapshot.Me.AvatarVariants[kind]=image;lastRender="";Render();status.Text="캐릭터 업로드 완료";}
  catch(Exception x){status.Text="캐릭터 업로드 실패";MessageBox.Show(x.Message,"업로드 실패");}
  finally{mediaBusy=false;}
 }
}
