/*
 * Drives a panel that spends sunlight and water to speed up apple growth, either ripening every
 * apple now or adding a fixed grow duration to each. RefreshData posts to the accelerate info
 * endpoint, copies the response into the shared static params object and calls Init on the panel
 * GameCtrl holds, which fills the texts and sets each button grey, white or counting down. Each
 * button checks water and sun locally, plays a video ad when its playImage child is shown, then
 * posts to the accelerate endpoint. On code 0 the used count is bumped, the apples are updated, an
 * effect plays and the panel closes.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Spine.Unity;
using Random = UnityEngine.Random;

public class AccelerateSunUI : MonoBehaviour
{
    public Text sunNumText;
    public Text waterNumText;
    public Text add4HBtnTitleNumText;
    public Text add4HBtnNumText;
    public Text subSunNum1Text;
    public Text subSunNum2Text;
    public Text subWaterNum1Text;
    public Text subWaterNum2Text;
    public Text btnInfo1Text;
    public Text btnInfo2Text;
    public Text bottomInfoBarText;
    public GameObject objTopNumInfo;
    public GameObject objTotalSunlight;
    public GameObject objTotalWaterlight;
    public Sprite btnWhiteBGS;
    public Sprite btnGreyBGS;
    public Sprite ripeNowBtnTextS;
    public Sprite add4HBtnTextS;
    public Button ripeNowBtn;
    public Button add4HBtn;
    public Button closeBtn;

    /// <summary>
    /// Shared by all instances. Init replaces it and RefreshData fills it in place, so the click
    /// handlers read whatever values were stored last.
    /// </summary>
    private static AccelerateSunUIParams _params;
    

    /// <summary>
    /// Creates the shared params object on first use, so callers can fill it before the panel has
    /// ever been initialised.
    /// </summary>
    public static AccelerateSunUIParams GetParamsInstance()
    {
        if (_params == null)
        {
            _params = new AccelerateSunUIParams();
        }
        return _params;
    }

    void Start()
    {
        ripeNowBtn.onClick.AddListener(OnClickRipeNowBtn);
        add4HBtn.onClick.AddListener(OnClickAdd4HBtn);
        closeBtn.onClick.AddListener(OnClickCloseBtn);
    }

    /// <summary>
    /// Stops any countdown tweens on the two info labels so they don't keep running while the panel
    /// is disabled.
    /// </summary>
    private void OnDisable()
    {
        LeanTween.cancel(btnInfo1Text.gameObject);
        LeanTween.cancel(btnInfo2Text.gameObject);
    }

    /// <summary>
    /// Re-fetches counts and timers whenever the app regains focus, so server values replace the
    /// ones shown before focus was lost.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            RefreshData();
        }
    }

    public void RefreshData(Action onComplete = null)
    {
        JSONObject ja = new JSONObject();
        ja.AddField("pos", "fruit_accelerate_info");
        // Fields are read from jo["data"]. Water pool, duration, intervals, free times and grow
        // values are not in this response and keep whatever the shared object already held.
        MySentManager.GetInstance().PostRequest("game/fruit/accelerate/info", ja, jo =>
        {
            Debug.Log($"----------------OnClickAccelerateSunBtn jo {jo}");
            AccelerateSunUIParams i = GetParamsInstance();
            jo = jo["data"];
            i.sun_pool = jo["sun_count"].ToFloat();
            i.fruit_mature_sun_count = jo["fruit_mature_sun_count"].ToFloat();
            i.fruit_accelerate_sun_count = jo["fruit_accelerate_sun_count"].ToFloat();
            i.fruit_mature_used_times = jo["fruit_mature_used_times"].ToFloat();
            i.fruit_accelerate_used_times = jo["fruit_accelerate_used_times"].ToFloat();
            i.fruit_mature_day_times = jo["fruit_mature_day_times"].ToFloat();
            i.fruit_accelerate_day_times = jo["fruit_accelerate_day_times"].ToFloat();
            i.fruit_mature_left_time = jo["fruit_mature_left_time"].ToFloat();
            i.fruit_accelerate_left_time = jo["fruit_accelerate_left_time"].ToFloat();
            // Init runs on the instance GameCtrl holds rather than on this, and stores the same
            // object i back into the static field.
            GameCtrl.GetInstance().accelerateSunUI.GetComponent<AccelerateSunUI>().Init(i);
            if (onComplete != null )
            {
                onComplete();
            }
        }, error =>
        {
            Debug.LogError("error : game/fruit/accelerate/info");
        });
    }

    public void Init(AccelerateSunUIParams m_params)
    {
        _params = m_params;
        // Earlier countdown tweens are cancelled before CheckCountDownTimer may start new ones, so
        // an old timer doesn't keep writing to the label.
        LeanTween.cancel(btnInfo1Text.gameObject);
        LeanTween.cancel(btnInfo2Text.gameObject);
        // The red dot is hidden first. ShowBtnWhite may show it again when a usable button has
        // enough water and sun.
        GameMain.GetInstance().HideRedDotAccelerateSun();
        sunNumText.text = m_params.sun_pool.ToString();
        waterNumText.text = Constant.WaterNumFormat((decimal) m_params.water_pool);
        subSunNum1Text.text = "-" + m_params.fruit_mature_sun_count;
        subSunNum2Text.text = "-" + m_params.fruit_accelerate_sun_count;
        // A duration of 0 gives the water needed to ripen now. The second call uses the accelerate
        // duration to get the other button's cost.
        HasWaterAccelerate(out decimal needW, 0);
        subWaterNum1Text.text = "-" + Constant.WaterNumFormat(needW);
        HasWaterAccelerate(out needW, m_params.fruit_accelerate_duration);
        subWaterNum2Text.text = "-" + Constant.WaterNumFormat(needW);

        // Whole hours print as an integer, e.g. 14400 s gives "4". Otherwise the value gets one
        // decimal place, e.g. 5400 s gives 1.5 and prints "1.5".
        if (m_params.fruit_accelerate_duration % 3600 == 0)
        {
            add4HBtnNumText.text = (m_params.fruit_accelerate_duration / 3600).ToString();
            add4HBtnTitleNumText.text = (m_params.fruit_accelerate_duration / 3600).ToString();
        }
        else
        {
            add4HBtnNumText.text = (m_params.fruit_accelerate_duration / 3600.0f).ToString("0.#");
            add4HBtnTitleNumText.text = (m_params.fruit_accelerate_duration / 3600.0f).ToString("0.#");
        }

        // The hours are rounded to two decimals, e.g. a grow time of 9000 s shows 2.5.
        bottomInfoBarText.text =
            $"每个苹果需消耗{Constant.WaterNumFormat((decimal) m_params.fruit_grow_water_count)}水滴，苹果自然成熟需要{System.Math.Round(m_params.fruit_grow_time / 3600.0f, 2)}小时";

        // playImage marks a button that needs a video ad. It is shown once used times reach the
        // free allowance, e.g. 1 use with 1 free shows it.
        InitButton(ripeNowBtn, m_params.fruit_mature_used_times, m_params.fruit_mature_day_free_times);
        InitButton(add4HBtn, m_params.fruit_accelerate_used_times, m_params.fruit_accelerate_day_free_times);
        // These are the daily uses left, with the float truncated. Zero greys the button with a
        // used-up message. Otherwise a running cooldown replaces the remaining-count text.
        int ripeTimes = (int) (_params.fruit_mature_day_times - _params.fruit_mature_used_times);
        int accelerateTimes = (int) (_params.fruit_accelerate_day_times - _params.fruit_accelerate_used_times);
        if (ripeTimes == 0)
        {
            btnInfo1Text.text = "今日次数已用完";
            ShowBtnGrey(ripeNowBtn);
        }
        else
        {
            bool isInCD = CheckCountDownTimer(ripeNowBtn, btnInfo1Text, m_params.fruit_mature_left_time, m_params.fruit_mature_interval);
            if (!isInCD)
            {
                btnInfo1Text.text = "今日剩余" + ripeTimes + "次";
            }
        }

        if (accelerateTimes == 0)
        {
            btnInfo2Text.text = "今日次数已用完";
            ShowBtnGrey(add4HBtn);
        }
        else
        {
            bool isInCD = CheckCountDownTimer(add4HBtn, btnInfo2Text, m_params.fruit_accelerate_left_time, m_params.fruit_accelerate_interval);
            if (!isInCD)
            {
                btnInfo2Text.text = "今日剩余" + accelerateTimes + "次";
            }
        }
    }

    void InitButton(Button btn, float used_times, float day_free_times)
    {
        if (used_times < day_free_times)
        {
            btn.transform.Find("playImage").gameObject.SetActive(false);
        }
        else
        {
            btn.transform.Find("playImage").gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Starts a countdown and returns true only when the left time is above 0 and no more than the
    /// interval. E.g. interval 600 and left 120 greys the button and starts a 120 s timer, while
    /// left 0 or 700 leaves it white. Each tick writes the formatted time. At zero the tween is
    /// cancelled, the button is restored and data is re-fetched.
    /// </summary>
    bool CheckCountDownTimer(Button btn, Text btnText, float countDowntime, float interval)
    {
        if (countDowntime <= interval && countDowntime > 0)
        {
            ShowBtnGrey(btn);
            Constant.CountDownTimer(btnText.gameObject, countDowntime, s =>
            {
                btnText.text = Constant.FormatTime(s);
                if (s == 0)
                {
                    LeanTween.cancel(btnText.gameObject);
                    ShowBtnWhite(btn);
                    RefreshData();
                }
            });
            return true;
        }
        else
        {
            ShowBtnWhite(btn);
            return false;
        }
    }

    /// <summary>
    /// Greying turns off both the ButtonClickInterval component and interactable, and swaps in the
    /// grey sprite at its native size.
    /// </summary>
    void ShowBtnGrey(Button btn)
    {
        btn.GetComponent<ButtonClickInterval>().enabled = false;
        btn.interactable = false;
        btn.GetComponent<Image>().sprite = btnGreyBGS;
        btn.GetComponent<Image>().SetNativeSize();
    }

    void ShowBtnWhite(Button btn)
    {
        btn.GetComponent<ButtonClickInterval>().enabled = true;
        btn.interactable = true;
        btn.GetComponent<Image>().sprite = btnWhiteBGS;
        btn.GetComponent<Image>().SetNativeSize();
        // Besides restoring the look, this decides the red dot. The dot is shown only if the
        // button still has daily uses and both water (checked by HasWaterAccelerate) and the sun
        // pool cover its cost. Any other button gets 0 uses and shows nothing.
        int accelerateTimes = 0;
        if (btn == add4HBtn)
        {
            accelerateTimes = (int) (_params.fruit_accelerate_day_times - _params.fruit_accelerate_used_times);
        }
        else if (btn == ripeNowBtn)
        {
            accelerateTimes = (int) (_params.fruit_mature_day_times - _params.fruit_mature_used_times);
        }

        if (accelerateTimes > 0)
        {
            if (btn == add4HBtn)
            {
                bool isHaveW = HasWaterAccelerate(out decimal needW, _params.fruit_accelerate_duration);
                if (isHaveW && _params.fruit_accelerate_sun_count <= _params.sun_pool)
                {
                    GameMain.GetInstance().ShowRedDotAccelerateSun();
                }
            } else if (btn == ripeNowBtn)
            {
                bool isHaveW = HasWaterAccelerate(out decimal needW);
                if (isHaveW && _params.fruit_mature_sun_count <= _params.sun_pool)
                {
                    GameMain.GetInstance().ShowRedDotAccelerateSun();
                }
            }
           
        }
    }

    void OnClickRipeNowBtn()
    {
        Debug.Log($"----------------OnClickRipeNowBtn HasWaterAccelerate ");
        // Water is checked before sun, so when both are short only the water toast appears.
        bool isHaveW = HasWaterAccelerate(out decimal needW);
        if (!isHaveW)
        {
            GameCtrl.GetInstance().OpenToastUI("水滴不足,无法加速.", "");
            return;
        }
        
        if (_params.fruit_mature_sun_count > _params.sun_pool)
        {
            GameCtrl.GetInstance().OpenToastUI("阳光不足,无法加速.", "");
            return;
        }

        JSONObject ja = new JSONObject();
        ja.AddField("pos", "fruit_mature");

        // With playImage shown, the request is sent only after the ad succeeds. The same payload
        // ja is posted either way.
        if (ripeNowBtn.transform.Find("playImage").gameObject.activeSelf)
        {
            MySentManager.GetInstance().ADVideo(ja, () =>
            {
                PostRipeNow(ja);
            }, error =>
            {
                GameCtrl.GetInstance().OpenToastUI("视频观看失败，请重试。", "");
            });
        }
        else
        {
            PostRipeNow(ja);
        }

    }

    void PostRipeNow(JSONObject data)
    {
        MySentManager.GetInstance().PostRequest("game/fruit/accelerate", data, jo =>
        {
            // Code 0 runs the local success path first and refreshes the whole UI with the
            // response only after the effect ends. Any other code refreshes at once and toasts the
            // server message when it is present and non-empty.
            if (jo["code"].ToInt() == 0)
            {
                RipeNowSuccess(() =>
                {
                    GameMain.GetInstance().RefreshAllUI(jo);
                });
            }
            else
            {
                GameMain.GetInstance().RefreshAllUI();
                if (jo.HasField("msg") && !Constant.IsNullStr(jo["msg"].str))
                {
                    Debug.Log("--------------------ACCELERATE_FRUIT--msg" + jo["msg"].str);
                    GameCtrl.GetInstance().OpenToastUI(jo["msg"].str, "");
                }
            }
        }, error =>
        {
            Debug.LogError("error : game/fruit/accelerate/info");
            GameCtrl.GetInstance().OpenToastUI(error, "");
            GameMain.GetInstance().RefreshAllUI();
        });
    }

    /// <summary>
    /// Same flow as ripening, but the cost uses the accelerate duration and sun count, and an ad
    /// failure here also refreshes all the UI.
    /// </summary>
    void OnClickAdd4HBtn()
    {
        bool isHaveW = HasWaterAccelerate(out decimal needW, _params.fruit_accelerate_duration);
        if (!isHaveW)
        {
            GameCtrl.GetInstance().OpenToastUI("水滴不足,无法加速.", "");
            return;
        }

        if (_params.fruit_accelerate_sun_count > _params.sun_pool)
        {
            GameCtrl.GetInstance().OpenToastUI("阳光不足,无法加速.", "");
            return;
        }

        JSONObject ja = new JSONObject();
        ja.AddField("pos", "fruit_accelerate");
        if (add4HBtn.transform.Find("playImage").gameObject.activeSelf)
        {
            MySentManager.GetInstance().ADVideo(ja, () =>
            {
                PostAdd4H(ja);
            }, error =>
            {
                GameCtrl.GetInstance().OpenToastUI("视频观看失败，请重试。", "");
                GameMain.GetInstance().RefreshAllUI();
            });
        }
        else
        {
            PostAdd4H(ja);
        }
    }

    void PostAdd4H(JSONObject data)
    {
        MySentManager.GetInstance().PostRequest("game/fruit/accelerate", data, jo =>
        {
            if (jo["code"].ToInt() == 0)
            {
                Debug.Log($"-------------------PostAdd4H jo {jo}");
                Add4HSuccess(() =>
                {
                    GameMain.GetInstance().RefreshAllUI(jo);
                });
            }
            else
            {
                GameMain.GetInstance().RefreshAllUI();
                if (jo.HasField("msg") && !Constant.IsNullStr(jo["msg"].str))
                {
                    GameCtrl.GetInstance().OpenToastUI(jo["msg"].str, "");
                }
            }
        }, error =>
        {
            Debug.LogError("error : game/fruit/accelerate/info");
            GameCtrl.GetInstance().OpenToastUI(error, "");
            GameMain.GetInstance().RefreshAllUI();
        });
    }

    void RipeNowSuccess(Action onComplete)
    {
        // The local used count is raised so the shared params reflect the spent use until the next
        // refresh. Apples ripen only in the effect's completion, while the panel closes right
        // away.
        _params.fruit_mature_used_times++;
        var apples = GameMain.GetInstance().appleArray;
        AudioCtrl.GetInstance().PlayWinAudio();
        EffectsManager.GetInstance().PlayFullSunshineEffect(() =>
        {
            foreach (Apple apple in apples)
            {
                apple.RipeNow();
            }
            if (onComplete != null)
            {
                onComplete();
            }
        });
        GameCtrl.GetInstance().CloseAccelerateSunUI();
    }

    /// <summary>
    /// Unlike ripening, grow time is added to every apple before the effect starts, and onComplete
    /// is handed straight to the effect.
    /// </summary>
    void Add4HSuccess(Action onComplete)
    {
        _params.fruit_accelerate_used_times++;
        var apples = GameMain.GetInstance().appleArray;
        foreach (Apple apple in apples)
        {
            apple.AddGrowTime(_params.fruit_accelerate_duration);
        }
        EffectsManager.GetInstance().PlayFullSunshineEffect(onComplete);
        GameCtrl.GetInstance().CloseAccelerateSunUI();
    }

    /// <summary>
    /// Sums each apple's water need for the given duration and compares it with WaterHole's pool,
    /// not with water_pool in these params. E.g. needs of 30 and 25 against a pool of 50 give water
    /// 55 and false. An exact match counts as enough.
    /// </summary>
    bool HasWaterAccelerate(out decimal water, decimal accelerate_duration = 0)
    {
        var apples = GameMain.GetInstance().appleArray;
        decimal needW = 0;
        for (int i = 0; i < apples.Length; i++)
        {
            needW += apples[i].GetNeedWaterAccelerate(accelerate_duration);
        }
        Debug.Log($"-------------needW {needW}  water_pool {WaterHole.GetParamsInstance().water_pool}");
        water = needW;
        if (needW <= WaterHole.GetParamsInstance().water_pool)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    void OnClickCloseBtn()
    {
        GameCtrl.GetInstance().CloseAccelerateSunUI();
    }

    /// <summary>
    /// Holds server-supplied counts and times as floats. The duration is in seconds, as shown by
    /// the division by 3600 when it is displayed as hours.
    /// </summary>
    public class AccelerateSunUIParams
    {
        public float sun_pool;
        public float water_pool;
        public float fruit_mature_sun_count;
        public float fruit_accelerate_sun_count;
        public float fruit_mature_used_times;
        public float fruit_accelerate_used_times;
        public float fruit_mature_day_times;
        public float fruit_accelerate_day_times;
        public float fruit_mature_day_free_times;
        public float fruit_accelerate_day_free_times;
        public long fruit_accelerate_duration;
        public float fruit_mature_interval;
        public float fruit_accelerate_interval;
        public float fruit_mature_left_time;
        public float fruit_accelerate_left_time;
        public float fruit_grow_time;
        public float fruit_grow_water_count;
    }
}
