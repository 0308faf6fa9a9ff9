using System;

/// <summary>
/// Server requests that split the reply: code 0 -> its data, another code -> (code, msg), no reply -> (-1, error).
/// </summary>
public static class RequestUtils
{
    public static void Request(string url, JSONObject data, Action<JSONObject> onSuccess, Action<int, string> onError)
    {
        MySentManager.GetInstance().PostRequest(url, data, reply =>
        {
            int code = reply["code"] != null ? reply["code"].ToInt() : -1;
            if (code == 0)
            {
                onSuccess?.Invoke(reply["data"]);
            }
            else
            {
                string msg = reply["msg"] != null ? reply["msg"].str : "";
                onError?.Invoke(code, msg);
            }
        }, error =>
        {
            onError?.Invoke(-1, error);
        });
    }
}
