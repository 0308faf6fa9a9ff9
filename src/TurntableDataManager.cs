/*
 * Singleton that caches wheel data from "game/wheel/info". Its constructor subscribes to the
 * refresh and login-success events. Each event sends a request: success stores the response and
 * emits a load-success event carrying it, while failure logs the error and clears the cache.
 */
using UnityEngine;

public class TurntableDataManager
{
    private static TurntableDataManager _instance;
    private JSONObject _turntableData;

    private TurntableDataManager()
    {
        EventBus.GetInstance().AddListener(EventDef.REFRESH_TURNTABLE_DATA, OnRefreshTurntableData);
        EventBus.GetInstance().AddListener(EventDef.WX_LOGIN_SUCCESS, OnRefreshTurntableData);
    }

    public static TurntableDataManager GetInstance()
    {
        if (_instance == null)
        {
            _instance = new TurntableDataManager();
        }
        return _instance;
    }

    /// <summary>
    /// Returns null until a request succeeds, and again after any failed request.
    /// </summary>
    public JSONObject GetTurntableData()
    {
        return _turntableData;
    }

    private void OnRefreshTurntableData(object param)
    {
        RequestUtils.Request("game/wheel/info", null, (JSONObject res) =>
        {
            _turntableData = res;
            EventBus.GetInstance().Emit(EventDef.LOAD_TURNTABLE_DATA_SUCCESS, _turntableData);
        }, (int errorCode, string err) =>
        {
            Debug.Log("加载转盘数据失败：" + err);
            _turntableData = null;
        });
    }
}
