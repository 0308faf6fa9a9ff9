/*
 * A tappable piece of sunlight that the player can claim through the server, or that can be sent
 * into a big sunshine heap. Start wires the click handler. If the player still has daily claims
 * left, Start also shows a pulsing hand hint for a while. A click checks the daily limit, posts
 * the stored value, and opens the collect dialog. A successful receipt destroys this object and
 * flies the amount to the accelerate button. ToBigSunshine instead moves the sunlight into a
 * receiver and adds its value to the heap. SetData must run first, since both paths use value.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///  大阳光
/// </summary>
public class Sunshine : MonoBehaviour
{
    /// <summary>
    /// Hint shown only while daily claims remain; its tweens are owned by this object's lifetime.
    /// </summary>
    public Image hand;

    [HideInInspector]
    public float value;

    void Start()
    {
        transform.GetComponent<Button>().onClick.AddListener(OnClickSunshine);

        if (GameMain.GetInstance().GetGameData().root.sun_gain_used_times < GameMain.GetInstance().GetGameData().config.sun_gain_day_times)
        {
            // The scale loop starts while the hand is hidden, so it is already pulsing when it
            // appears. Example: sun_fall_duration 10 shows the hand at 3 s and keeps it 6 s before
            // it fades.
            hand.gameObject.LeanScale(Vector3.one * 0.9f, 1f).setRepeat(-1);
            hand.gameObject.SetActive(false);
            float sun_fall_duration = GameMain.GetInstance().GetGameData().config.sun_fall_duration;
            float SHOW_DELAY_TIME = sun_fall_duration * 0.3f;
            float showTime = sun_fall_duration * 0.6f;

            LeanTween.delayedCall(hand.gameObject, SHOW_DELAY_TIME, delegate ()
            {
                hand.gameObject.SetActive(true);

                LeanTween.delayedCall(hand.gameObject, showTime, delegate ()
                {
                    // Stops the endless scale loop before the fade, so the two tweens don't fight
                    // over the hand.
                    LeanTween.cancel(hand.gameObject);
                    Constant.FadeOut(hand.gameObject, 0.2f);
                });
            });
        }
        else
        {
            hand.gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        // Drops pending delayed calls on the hand, so they never touch it after this sunlight is
        // gone.
        LeanTween.cancel(hand.gameObject);
    }

    private void OnClickSunshine()
    {
        // 拦截
        if (GameMain.GetInstance().GetGameData().root.sun_gain_used_times < GameMain.GetInstance().GetGameData().config.sun_gain_day_times)
        {
            Intercept();
        }
        else
        {
            GameCtrl.GetInstance().OpenToastUI("拦截已达上限，请明日再试。", "");
        }
    }

    /// <summary>
    /// 阳光拦截
    /// </summary>
    private void Intercept()
    {
        JSONObject data = new JSONObject();
        data.AddField("pos", "sun_gain_info");
        data.AddField("count", value);
        Debug.Log("----------------OnClickSunshine- data " + data);
        // A response code of 0 means the claim is allowed. Any other code just refreshes the UI.
        MySentManager.GetInstance().PostRequest("game/sun/gain/info", data, delegate (JSONObject jo)
        {
            if (jo["code"].ToInt() == 0)
            {
                // Position and scale are captured before the dialog, because the success path
                // destroys this object before the fly effect starts.
                Vector3 worldPos = this.transform.position;
                Vector3 sca = transform.localScale;

                var uiParams = new CollectUI.UIParams();
                uiParams.adRewardType = jo["data"]["ad"]["reward_type"].ToInt();
                uiParams.collectType = CollectUI.CollectType.SingleSunlight;
                uiParams.collectNum = jo["data"]["count"].ToInt();
                uiParams.maxTimes = jo["data"]["total_times"].ToInt();
                uiParams.crtTimes = jo["data"]["used_times"].ToInt();
                uiParams.adRate = jo["data"]["rate"].ToInt();
                uiParams.pos = "sun_gain";
                uiParams.uiType = "Sunshine1";
                uiParams._closeHandler = delegate (CollectUI.DoReceiveType rt, JSONObject treeJo, JSONObject postData)
                {
                    Debug.Log("----------------OpenCollectUI- rt " + rt);
                    if (rt == CollectUI.DoReceiveType.success)
                    {
                        float num;
                        if (postData["is_ad"].b)
                        {
                            // Watching the ad multiplies the claimed count by the server rate,
                            // e.g. count 5 at rate 3 gives 15.
                            num = postData["count"].ToInt() * uiParams.adRate;
                        }
                        else
                        {
                            num = postData["count"].ToInt();
                        }
                        // Caught sunlight leaves at once, so it can't be caught again or land in a heap.
                        Destroy(gameObject);
                        EffectsManager.GetInstance().MoveToAccelerateSunBtn(sca, worldPos, num, delegate ()
                        {
                            GameMain.GetInstance().RefreshAllUI(treeJo);
                        });
                    }
                };
                GameCtrl.GetInstance().OpenCollectUI(uiParams);
            }
            else
            {
                GameMain.GetInstance().RefreshAllUI();
            }
        }, delegate (string error)
        {
            Debug.LogError(error);
            GameCtrl.GetInstance().OpenToastUI("拦截已达上限，请明日再试。", "");

            GameMain.GetInstance().RefreshAllUI();

        });
    }

    public void SetData(float _value)
    {
        value = _value;
    }

    /// <summary>
    /// Fade and flight share one duration, so the sunlight vanishes as it arrives. Its value is
    /// added only on arrival.
    /// </summary>
    public void ToBigSunshine()
    {
        //寻找阳光落入的BigSunshine
        var receiver = GameMain.GetInstance().GetBigSunshineDefault();
        if (receiver != null)
        {
            float MOVE_TIME = 0.8f;
            Constant.FadeOut(gameObject, MOVE_TIME);
            // 飞到BigSunshine
            transform.LeanMove(receiver.transform.position, MOVE_TIME).setOnComplete(delegate ()
            {
                GameMain.GetInstance().AddSunHeap(value);
                Destroy(gameObject);
            });
        }
        else
        {
            // With no receiver available, the sunlight fades out and is destroyed, and its value
            // is not added.
            GameCtrl.GetInstance().OpenToastUI("请使用！", "阳光满了");
            Constant.FadeOut(gameObject, 1f, delegate ()
            {
                Destroy(gameObject);
            });
        }
    }
}
