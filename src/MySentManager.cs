using System;
using System.IO;
using System.Net.Http;
using System.Text;
using UnityEngine;

/// <summary>
/// Talks to the game server: JSON POSTs with the login token, the login itself, and the rewarded videos.
/// </summary>
public class MySentManager : MonoBehaviour
{
    private static MySentManager _instance;
    private static readonly HttpClient Client = new HttpClient();

    /// <summary>
    /// The game server's address, set by the scene; request paths are added after it.
    /// </summary>
    public string serverUrl;

    private string _token;

    public static MySentManager GetInstance()
    {
        return _instance;
    }

    private void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// Waits for the reply (the engine has one thread) and hands the whole parsed reply (code, msg, data)
    /// to onSuccess; a failed connection or an HTTP error status goes to onError.
    /// </summary>
    public void PostRequest(string url, JSONObject data, Action<JSONObject> onSuccess, Action<string> onError)
    {
        string body = data != null ? data.ToString() : "{}";
        JSONObject reply;
        try
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, serverUrl.TrimEnd('/') + "/" + url);
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            if (!string.IsNullOrEmpty(_token))
            {
                request.Headers.Add("token", _token);
            }
            using (HttpResponseMessage response = Client.Send(request))
            {
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException("HTTP " + (int)response.StatusCode + " " + response.ReasonPhrase);
                }
                using (StreamReader reader = new StreamReader(response.Content.ReadAsStream(), Encoding.UTF8))
                {
                    reply = new JSONObject(reader.ReadToEnd());
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("请求失败 " + url + "：" + e.Message);
            onError?.Invoke(e.Message);
            return;
        }
        onSuccess?.Invoke(reply);
    }

    /// <summary>
    /// Keeps the token and emits WX_LOGIN_SUCCESS; onDone runs either way, so a failed login plays as a guest.
    /// </summary>
    public void Login(Action onDone)
    {
        RequestUtils.Request("user/login", null, data =>
        {
            _token = data != null && data["token"] != null ? data["token"].str : null;
            Debug.Log("登录成功");
            EventBus.GetInstance().Emit(EventDef.WX_LOGIN_SUCCESS, null);
            onDone?.Invoke();
        }, (code, msg) =>
        {
            Debug.LogError("登录失败：" + code + " " + msg);
            onDone?.Invoke();
        });
    }

    public bool IsLogin()
    {
        return !string.IsNullOrEmpty(_token);
    }

    /// <summary>
    /// On success the token is dropped (a guest from then on) and the game reloads.
    /// </summary>
    public void RemoveAccount()
    {
        RequestUtils.Request("user/remove", null, data =>
        {
            _token = null;
            GameCtrl.GetInstance().OpenToastUI("账号已注销");
            GameMain.GetInstance().RefreshAllUI();
        }, (code, msg) =>
        {
            GameCtrl.GetInstance().OpenToastUI(msg);
        });
    }

    /// <summary>
    /// Plays a rewarded video with data's JSON as the reward's extra.
    /// </summary>
    public void ADVideo(JSONObject data, Action onSuccess, Action<string> onError)
    {
        AdSdk.RewardedVideo.Show(data.ToString(), onSuccess, onError);
    }
}
