/*
 * Holds a stored amount of sunshine up to a cap, shows it as a number and a scaled icon, and lets
 * the player collect it. The amount lives in PlayerPrefs, so it persists between sessions.
 * AddSunshine fills it and returns any overflow. A click either plays the tutorial flight or asks
 * the server for collect options and opens the collect dialog. Clear empties the store after a
 * successful collection, or once the tutorial flight finishes.
 */
using UnityEngine;
using UnityEngine.UI;

public class BigSunshine : MonoBehaviour
{
    public Image icon;
    /// <summary>
    /// Cap set by Init. AddSunshine divides by it and clamps to it, so Init must run first.
    /// </summary>
    public float valueMAX;

    public float SunNum
    {
        get
        {
            // The key includes the sibling index, so each sibling keeps its own stored value, and
            // moving this object in the hierarchy reads a different entry. The field is refreshed
            // on every read.
            sunNum = PlayerPrefs.GetFloat("sunNum" + transform.GetSiblingIndex(), 0f);
            return sunNum;
        }
        set
        {
            PlayerPrefs.SetFloat("sunNum" + transform.GetSiblingIndex(), value);
            sunNum = value;
        }
    }


    private float sunNum;
    public Text numText;

    // Start is called before the first frame update
    void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(delegate { OnClickBigSunshine(); });
    }

    private void OnClickBigSunshine()
    {
        // In tutorial step 3 the stored amount flies to the accelerate button without a server
        // call. It is cleared only when the flight finishes.
        if (HelpUI.StepNum == HelpUI.HelpState.HelpStep3)
        {
            HelpUI.GetInstance().CloseALL();
            HelpUI.GetInstance().OpenShieldBg();
            gameObject.SetActive(false);

            var moveSunValue = SunNum; //阳光值
            EffectsManager.GetInstance().MoveToAccelerateSunBtn(this.transform.localScale, this.transform.position,
                moveSunValue, () =>
                {
                    Clear();
                    HelpUI.GetInstance().CloseShieldBg();
                    HelpUI.GetInstance().CheckHelp(HelpUI.HelpState.HelpStep4);
                });
        }
        else
        {
            GameMain.GetInstance().sunLauncher.CloseSunBubbleTips();

            JSONObject reqJo = new JSONObject();
            reqJo.AddField("pos", "sun_collect_info");
            // Sends the currently stored amount. The reply gives how much can be collected, the
            // collect count limits and the ad multiplier.
            reqJo.AddField("count", SunNum);
            MySentManager.GetInstance().PostRequest("game/sun/collect/info", reqJo,
                delegate(JSONObject jo)
                {
                    if (jo["code"].ToInt() == 0)
                    {
                        var uiParams = new CollectUI.UIParams();

                        //是否有视频
                        uiParams.adRewardType = jo["data"]["ad"]["reward_type"].ToInt();
                        //type
                        uiParams.collectType = CollectUI.CollectType.MultiSunlight;
                        //可收取阳光多少
                        uiParams.collectNum = jo["data"]["count"].ToInt();
                        //最大收取次数
                        uiParams.maxTimes = jo["data"]["total_times"].ToInt();
                        //当前收取次数
                        uiParams.crtTimes = jo["data"]["used_times"].ToInt();
                        //视频收益倍率
                        uiParams.adRate = jo["data"]["rate"].ToInt();
                        //收取阳光方式
                        uiParams.pos = "sun_collect";
                        //收取阳光场景
                        uiParams.uiType = "BigSunshine";
                        uiParams._closeHandler = delegate(CollectUI.DoReceiveType rt, JSONObject treeJo,
                            JSONObject postData)
                        {
                            //直接点领取  正常领取   广告视频领取  取消领取（直接点关闭）
                            Debug.Log("------------OnClickBigSunshine----OpenCollectUI- rt " + rt + "  treejo " +
                                      treeJo);
                            if (rt == CollectUI.DoReceiveType.success)
                            {
                                gameObject.SetActive(false);
                                // The flying amount is the count actually posted, multiplied by
                                // the ad rate when collected through an ad. For example, count 10
                                // with rate 3 gives 30. Any other close result leaves the stored
                                // sunshine untouched.
                                var moveSunValue = postData["is_ad"].b
                                    ? postData["count"].ToInt() * uiParams.adRate
                                    : postData["count"].ToInt(); //阳光值
                                Clear();
                                EffectsManager.GetInstance().MoveToAccelerateSunBtn(this.transform.localScale,
                                    this.transform.position,
                                    moveSunValue, () => { GameMain.GetInstance().RefreshAllUI(treeJo); });
                            }
                        };
                        GameCtrl.GetInstance().OpenCollectUI(uiParams);
                    }
                    else
                    {
                        GameMain.GetInstance().RefreshAllUI(null);
                    }
                }, delegate(string error)
                {
                    Debug.LogError(error);
                    GameMain.GetInstance().RefreshAllUI(null);
                });
        }
    }

    public void Init(float m_valueMAX)
    {
        valueMAX = m_valueMAX;
    }

    public bool IsMax()
    {
        // Reaching the cap and exceeding it both count as full, and exceeding it also logs an
        // error.
        if (SunNum == valueMAX)
        {
            return true;
        }

        if (SunNum > valueMAX)
        {
            Debug.LogError("BigSunshine Error value  valueMAX ");
            return true;
        }

        return false;
    }

    public void Clear()
    {
        SunNum = 0;
    }

    // 返回多出去的部分
    public float AddSunshine(float m_value)
    {
        var oldValue = SunNum;
        // Clamped between zero and the cap. With cap 100, stored 90 and an add of 25, the stored
        // amount becomes 100 and 25 - 10 = 15 is returned.
        SunNum = Mathf.Clamp(SunNum + m_value, 0f, valueMAX);

        numText.text = SunNum.ToString();
        // The icon scales from 0.7 when empty to 1 when full, tweened over 0.2.
        Vector3 toVector = Vector3.one * Mathf.Lerp(0.7f, 1f, SunNum / valueMAX);
        icon.gameObject.LeanScale(toVector, 0.2f);
        m_value -= (SunNum - oldValue);
        // Hidden when empty and shown otherwise, so adding sunshine alone can make it visible
        // again.
        if (SunNum == 0f)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }

        return m_value;
    }
}
