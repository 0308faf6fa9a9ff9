/*
 * One slot of stored water. Its amount is kept in PlayerPrefs under a key built from the slot's
 * sibling index, so each slot's amount outlives the session but is tied to its position among
 * siblings. AddWater fills the slot up to its maximum and hands back what didn't fit. It also
 * updates the label, the icon size and whether the slot is visible. A click either runs the
 * tutorial's free transfer into the water hole, or asks the server and opens the collect dialog.
 * In both cases the slot is cleared and the water is animated into the hole.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///  水滴
/// </summary>
public class WaterDrop : MonoBehaviour
{
    public Image icon;


    /// <summary>
    /// Cache of the saved amount. The property refreshes it from PlayerPrefs on every read.
    /// </summary>
    private float waterDropMassNum;
    public float waterDropMassNumMAX;
    public float WaterDropMassNum
    {
        get
        {
            // Reads from storage on every access. If this object moves among its siblings, it
            // reads another slot's saved value.
            waterDropMassNum = PlayerPrefs.GetFloat("waterDropMassNum" + transform.GetSiblingIndex(), 0f);
            return waterDropMassNum;
        }
        set
        {
            PlayerPrefs.SetFloat("waterDropMassNum" + transform.GetSiblingIndex(), value);
            waterDropMassNum = value;
        }
    }
    public Text numText;
    void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() => { OnClickWaterDrop(); });
    }


    void OnClickWaterDrop()
    {
        // During tutorial step 2 the server is skipped, and the drop goes straight into the hole
        // to advance the tutorial.
        if (HelpUI.StepNum == HelpUI.HelpState.HelpStep2)
        {
            HelpUI.GetInstance().CloseALL();
            HelpUI.GetInstance().OpenShieldBg();
            transform.gameObject.SetActive(false);

            var from = transform.position;
            var to = GameMain.GetInstance().waterHole.transform.position;
            // The amount is read before Clear, which zeroes the saved value.
            var num = (decimal)WaterDropMassNum;
            Clear();
            EffectsManager.GetInstance().DropJumpToHole(transform.localScale, from, to, num, delegate ()
            {
                HelpUI.GetInstance().CloseShieldBg();
                HelpUI.GetInstance().CheckHelp(HelpUI.HelpState.HelpStep3, null, null);
            });
        }
        else
        {
            GameMain.GetInstance().waterLauncher.CloseWaterBubbleTips();
            var data = new JSONObject();
            data.AddField("pos", "water_collect_info");
            Debug.Log("------------------WaterDropMassNum  GetSiblingIndex " + transform.GetSiblingIndex());
            Debug.Log("------------------WaterDropMassNum " + WaterDropMassNum);
            data.AddField("count", WaterDropMassNum);

            Debug.Log("----------------COLLECT_WATER_INFO- data " + data);
            MySentManager.GetInstance().PostRequest("game/water/collect/info", data,
                 delegate (JSONObject jo)
                 {
                     Debug.Log("--------------------- COLLECT_WATER_INFO jo  " + jo);
                     if (jo["code"].ToInt() == 0)
                     {
                         var uiParams = new CollectUI.UIParams();
                         uiParams.adRewardType = jo["data"]["ad"]["reward_type"].ToInt();
                         uiParams.collectType = CollectUI.CollectType.Drip;
                         uiParams.collectNum = jo["data"]["count"].ToInt();
                         uiParams.maxTimes = jo["data"]["total_times"].ToInt();
                         uiParams.crtTimes = jo["data"]["used_times"].ToInt();
                         uiParams.adRate = jo["data"]["rate"].ToInt();
                         uiParams.pos = "water_collect_info";
                         uiParams.uiType = "Drip1";
                         // The effect's start and end points are taken when the response arrives,
                         // before the dialog closes.
                         Vector3 from = transform.position;
                         var to = GameMain.GetInstance().waterHole.transform.position;
                         uiParams._closeHandler = delegate (CollectUI.DoReceiveType rt, JSONObject treeJo, JSONObject postData)
                         {
                             if (rt == CollectUI.DoReceiveType.success)
                             {
                                 gameObject.SetActive(false);
                                 decimal num;
                                 if (postData["is_ad"].b)
                                 {
                                     // An ad claim multiplies the count by the server rate, e.g.
                                     // 300 at rate 2 gives 600. It uses decimal to keep large
                                     // amounts exact.
                                     num = postData["count"].ToDecimal() * uiParams.adRate;
                                 }
                                 else
                                 {
                                     num = postData["count"].ToDecimal();
                                 }
                                 Clear();
                                 EffectsManager.GetInstance().DropJumpToHole(transform.localScale, from, to, num, delegate () {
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
                     GameMain.GetInstance().RefreshAllUI();
                 }
                );
        }
    }
    /// <summary>
    /// 初始化数据
    /// </summary>
    /// <param name="m_WaterDropMassNumMAX">最大水滴数量</param>
    public void Init(float m_WaterDropMassNumMAX)
    {
        waterDropMassNumMAX = m_WaterDropMassNumMAX;
    }
    /// <summary>
    /// 是否大于或等于最大值
    /// </summary>
    /// <returns></returns>
    public bool IsMax()
    {
        // Compares floats exactly. AddWater clamps to the maximum, so a full slot lands exactly on
        // it. A value above the maximum also counts as full but is logged.
        if (WaterDropMassNum == waterDropMassNumMAX)
        {
            return true;
        }
        else if (WaterDropMassNum > waterDropMassNumMAX)
        {
            Debug.LogError("BigSunshine Error WaterDropMassNum  WaterDropMassNumMAX ");
            return true;
        }
        return false;
    }
    /// <summary>
    /// 清零
    /// </summary>
    public void Clear()
    {
        // Goes through the property, so the saved PlayerPrefs value is zeroed as well.
        WaterDropMassNum = 0;
    }
    /// <summary>
    /// 当前数量增加
    /// </summary>
    /// <param name="m_waterDropMassNum">数量</param>
    /// <returns>剩余数量</returns>
    public float AddWater(float m_waterDropMassNum, bool showEffect = true)
    {
        // Example: maximum 5000, current 4500, adding 800 clamps to 5000. addNum is then 500, and
        // 300 is returned as the remainder. A negative amount drains the slot down to 0.
        float before = WaterDropMassNum;
        WaterDropMassNum = Mathf.Clamp(WaterDropMassNum + m_waterDropMassNum, 0, waterDropMassNumMAX);

        if (WaterDropMassNum == 0)
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            if (!gameObject.activeSelf)
            {
                // When the slot reappears, the icon starts from zero scale. It jumps to the
                // fill-based size below only if water was actually added.
                gameObject.SetActive(true);
                LeanTween.cancel(icon.gameObject);
                icon.gameObject.transform.localScale = Vector3.zero;
            }
        }

        numText.text = Constant.WaterNumFormat((decimal)WaterDropMassNum);
        // The icon grows from 0.7 when empty to 1 when full. At 2500 of 5000 it is 0.85.
        Vector3 sca = Vector3.one * Mathf.Lerp(0.7f, 1f, WaterDropMassNum / waterDropMassNumMAX);
        float addNum = WaterDropMassNum - before;
        m_waterDropMassNum -= addNum;
        if (addNum > 0)
        {
            LeanTween.cancel(icon.gameObject);
            icon.transform.localScale = sca;
        }

        // This threshold decides final visibility. Amounts under 1000 leave the slot hidden even
        // if the branch above activated it. The add effect plays only at 1000 or more.
        if (WaterDropMassNum >= 1000)
        {
            if (showEffect)
            {
                EffectsManager.GetInstance().PlayAddWaterDropEffect(transform, addNum);
            }
            transform.gameObject.SetActive(true);
        }
        else
        {
            transform.gameObject.SetActive(false);
        }

        return m_waterDropMassNum;
    }
}
