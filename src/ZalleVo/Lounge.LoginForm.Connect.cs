using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.IO.Compression;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
namespace ZalleVo;

public partial class Lounge {
    private sealed partial class du {
    /// <summary>
    /// Sign-in or registration against the server typed in the URL box; a second call while one is
    /// running returns at once, and both buttons stay disabled until the finally block runs.
    /// </summary>
    internal async Task Connect(bool register) {
        if (connecting)
            return;
        connecting = true;
        submit.IsEnabled = false;
        switchMode.IsEnabled = false;
        try {
            // An unparseable address throws UriFormatException, which lands in the catch below and
            // is shown as a connection failure.
            var entered = new Uri(url.Text.Trim());
            if (entered.Scheme != "https" && entered.Scheme != "http")
                throw new Exception("HTTP 또는 HTTPS 주소를 입력하세요.");
            // Trailing slashes are dropped so the "/api/..." paths appended later never produce a
            // double slash.
            acp.server = entered.ToString().TrimEnd('/');
            var result = await acp.http.PostAsJsonAsync(acp.server + (register ? "/api/register" : "/api/login"), register ? (object)new { email=email.Text,password=password.Password,name=name.Text } : new { email=email.Text,password=password.Password });
            if (!result.IsSuccessStatusCode) throw new Exception(await result.Content.ReadAsStringAsync());
            using var doc = JsonDocument.Parse(await result.Content.ReadAsStringAsync());
            acp.token = doc.RootElement.GetProperty("token").GetString();
            // Every later request on this client, including the snapshot and avatar fetches,
            // carries the token from here on.
            acp.http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", acp.token);
            acp.selected = null;
            acp.snapshot = await acp.http.GetFromJsonAsync<Snapshot>(acp.server + "/api/snapshot?assets=refs", acp.json) ?? new Snapshot();
            // Clock skew in milliseconds, positive when the server runs ahead of this machine.
            acp.offsetMs = (acp.snapshot.ServerTime - DateTimeOffset.UtcNow).TotalMilliseconds;
            await acp.LoadAvatarAssets(acp.snapshot);
            // A failed settings save only warns; the sign-in still goes on.
            try { LoginSettings.Save(email.Text, acp.server, remember.IsChecked == true, null); } catch (Exception saveError) { MessageBox.Show("로그인은 완료했지만 아이디 저장에 실패했습니다: " + saveError.Message); }
            // The window switch happens only after the snapshot and avatars have loaded, so any
            // earlier failure leaves this form open.
            acp.demo = false; acp.positionReady=false; acp.lastRender=""; acp.ShowHome(); w.Close(); acp.Show(); acp.timer.Start(); acp.Listen(acp.token);
        } catch(Exception e){MessageBox.Show(e.Message,"연결 실패");}
        finally { connecting = false; submit.IsEnabled = true; switchMode.IsEnabled = true; }
    }
    }
}
