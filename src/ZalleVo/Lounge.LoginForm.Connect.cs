/*
 * Signs in or registers with a server the user enters, loads the first snapshot and switches from
 * the login window to the lounge. Connect sets a connecting flag and disables both buttons so
 * further clicks are ignored until the finally block restores them.
 */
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
    private sealed partial class LoginForm {
    internal async Task Connect(bool register) {
        if (connecting)
            return;
        connecting = true;
        submit.IsEnabled = false;
        switchMode.IsEnabled = false;
        try {
            // An address that cannot be parsed throws here and reaches the same catch as any other
            // failure.
            var entered = new Uri(url.Text.Trim());
            if (entered.Scheme != "https" && entered.Scheme != "http")
                throw new Exception("HTTP 또는 HTTPS 주소를 입력하세요.");
            // The server is stored before the request, so it keeps the entered address even when
            // sign-in fails.
            lounge.server = entered.ToString().TrimEnd('/');
            var result = await lounge.http.PostAsJsonAsync(lounge.server + (register ? "/api/register" : "/api/login"), register ? (object)new { email=email.Text,password=password.Password,name=name.Text } : new { email=email.Text,password=password.Password });
            // The response body becomes the error text shown in the failure box.
            if (!result.IsSuccessStatusCode) throw new Exception(await result.Content.ReadAsStringAsync());
            using var doc = JsonDocument.Parse(await result.Content.ReadAsStringAsync());
            lounge.token = doc.RootElement.GetProperty("token").GetString();
            lounge.http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", lounge.token);
            lounge.selected = null;
            lounge.snapshot = await lounge.http.GetFromJsonAsync<Snapshot>(lounge.server + "/api/snapshot?assets=refs", lounge.json) ?? new Snapshot();
            // Positive when the server clock is ahead; a server 500 ms ahead gives 500.
            lounge.offsetMs = (lounge.snapshot.ServerTime - DateTimeOffset.UtcNow).TotalMilliseconds;
            await lounge.LoadAvatarAssets(lounge.snapshot);
            // A failure to save settings is only reported, and sign-in still completes.
            try { LoginSettings.Save(email.Text, lounge.server, remember.IsChecked == true, null); } catch (Exception saveError) { MessageBox.Show("로그인은 완료했지만 아이디 저장에 실패했습니다: " + saveError.Message); }
            lounge.demo = false; lounge.positionReady=false; lounge.lastRender=""; lounge.ShowHome(); w.Close(); lounge.Show(); lounge.timer.Start(); lounge.Listen(lounge.token);
        } catch(Exception e){MessageBox.Show(e.Message,"연결 실패");}
        finally { connecting = false; submit.IsEnabled = true; switchMode.IsEnabled = true; }
    }
    }
}
