/*
 * Builds an in-memory sample Snapshot in which seven members share seven rooms of ten messages
 * each. Times are offsets from one UtcNow reading, so the ordering is the same on every run.
 * Members[0] becomes Me and the other six become Friends.
 */
namespace ZalleVo;

public static class Demo {
    public static Snapshot Make() {
        var now = DateTimeOffset.UtcNow;
        string[] names = ["나", "민수", "지연", "수빈", "하늘", "도윤", "유진"];
        // Member i was last active 12·i seconds ago, so demo3 was active 36 seconds ago.
        var members = names.Select((name, i) => new Member { Id = "demo" + i, Name = name, LastActivity = now.AddSeconds(-i * 12) }).ToList();
        members[5].Typing = true;
        // These two overrides run after creation: demo5 is marked as typing, and demo4's activity
        // is pushed back to two minutes ago.
        members[4].LastActivity = now.AddMinutes(-2);
        // All rooms share one members list. Room 0 has no unread messages and room i has i+2, so
        // room 3 has 5. Message j is sent by member j%7, so message 7 comes from demo0. Its
        // emotion is happy when j%4 is 0 and surprised when it is 3. Its time is ((9−j)·18 + 40·i)
        // seconds ago, so message 9 in room 0 is now and message 0 in room 1 is 202 seconds ago.
        var rooms = Enumerable.Range(0, 7).Select(i => new Room {
            Id = "room" + i,
            Title = new[] { "당근 라운지", "오늘 저녁", "게임 모임", "디자인 이야기", "주말 산책", "친구들", "스터디" }[i],
            Members = members,
            At = now.AddMinutes(-i),
            Unread = i == 0 ? 0 : i + 2,
            Messages = Enumerable.Range(0, 10).Select(j => new Message {
                Id = i + "-" + j, UserId = members[j % 7].Id, Name = members[j % 7].Name,
                Text = new[] { "오늘도 만나서 반가워 ㅎㅎ", "캐릭터 표정이 바로 바뀌네!", "저녁에 같이 이야기할까?", "헉 벌써 이 시간이야?!", "내일 보자!", "좋아 ㅋㅋ", "잠깐 확인하고 올게", "응 기다릴게", "이전 대화는 위로 스크롤해 봐", "바탕화면에서 함께 이야기해요" }[j],
                Emotion = j % 4 == 0 ? "happy" : j % 4 == 3 ? "surprised" : "neutral", At = now.AddSeconds(-((9 - j) * 18 + i * 40)), Reads = j < 8 ? 5 : 2
            }).ToList()
        }).ToList();
        // Friends is a new list and does not include Me.
        return new Snapshot { Me = members[0], Rooms = rooms, Friends = [.. members.Skip(1)] };
    }
}
