/*
 * Holds the game's pop-up panels and opens or closes them by toggling their objects, first calling
 * each panel's Init or RefreshData where it takes parameters. The fruit market opens only after a
 * game/market/info reply with code 0; any other reply or a request error becomes a toast instead.
 * Other code reaches it through the static instance that Awake sets.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 面板控制：打开即显示面板，关闭即隐藏。
/// </summary>
public class GameCtrl : MonoBehaviour
{
    public GameObject accelerateSunUI;
    public CollectUI collectUI;
    public AppleCollectUI appleCollectUI;
    public FruitMarketUI fruitMarketUI;
    public CaskUI caskUI;
    public AccountCancellationUI accountCancellationUI;

    public GameObject toastUI;
    public Text toastTitleText;
    public Text toastMsgText;

    private static GameCtrl _instance;

    public static GameCtrl GetInstance()
    {
        return _instance;
    }

    void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// 提示显示2秒，新的提示重新计时。
    /// </summary>
    public void OpenToastUI(string msg, string title = "")
    {
        toastTitleText.text = title;
        toastMsgText.text = msg;
        toastUI.SetActive(true);
        // Without this cancel, a toast opened 1.5 s after another would be hidden 0.5 s later by
        // the first toast's timer.
        LeanTween.cancel(toastUI);
        LeanTween.delayedCall(toastUI, 2f, () => { toastUI.SetActive(false); });
    }

    /// <summary>
    /// OnEnable needs Init done and OnDisable clears it, so an open panel is hidden first.
    /// </summary>
    public void OpenCollectUI(CollectUI.UIParams p)
    {
        if (collectUI.gameObject.activeSelf)
        {
            collectUI.gameObject.SetActive(false);
        }
        collectUI.Init(p);
        collectUI.gameObject.SetActive(true);
    }

    public void CloseCollectUI()
    {
        collectUI.gameObject.SetActive(false);
    }

    public void OpenAppleCollectUI(AppleCollectUI.UIParams p)
    {
        // Init runs before the panel is shown so it opens with the new parameters.
        appleCollectUI.Init(p);
        appleCollectUI.gameObject.SetActive(true);
    }

    public void CloseAppleCollectUI()
    {
        appleCollectUI.gameObject.SetActive(false);
    }

    public void OpenAccelerateSunUI()
    {
        accelerateSunUI.SetActive(true);
        // Here RefreshData runs after activation; ApplyGameData also calls it whether the panel is
        // shown or not.
        accelerateSunUI.GetComponent<AccelerateSunUI>().RefreshData();
    }

    public void CloseAccelerateSunUI()
    {
        accelerateSunUI.SetActive(false);
    }

    public void OpenFruitMarketUI()
    {
        MySentManager.GetInstance().PostRequest("game/market/info", new JSONObject(), jo =>
        {
            Debug.Log("----------------OpenFruitMarketUI jo " + jo);
            if (jo["code"].ToInt() == 0)
            {
                // The data object is parsed into the panel's parameters before it is shown.
                fruitMarketUI.Init(JsonUtility.FromJson<FruitMarketUI.FruitMarketUIParams>(jo["data"].ToString()));
                fruitMarketUI.gameObject.SetActive(true);
            }
            else
            {
                // Uses the server's msg when the reply has one, otherwise a fixed fallback text.
                OpenToastUI(jo.HasField("msg") ? jo["msg"].str : "请求失败", "");
            }
        }, error =>
        {
            Debug.LogError("game/market/info error: " + error);
            OpenToastUI(error, "");
        });
    }

    public void CloseFruitMarketUI()
    {
        fruitMarketUI.gameObject.SetActive(false);
    }

    public void OpenCaskUI()
    {
        // Uses the shared parameters that GameMain.ApplyGameData fills from each game/info reply.
        caskUI.Init(CaskUI.GetParamsInstance());
        caskUI.gameObject.SetActive(true);
    }

    public void CloseCaskUI()
    {
        caskUI.gameObject.SetActive(false);
    }

    public void OpenAccountCancellationUI()
    {
        accountCancellationUI.gameObject.SetActive(true);
    }
}
