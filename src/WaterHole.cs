/*
 * Shows the shared water pool and drains it on a repeating timer. Each tick charges for the
 * immature apples and the grass currently present. Every update of the displayed amount also
 * starts or stops apple growth. It refreshes the tips with the remaining amount and growth time,
 * and picks one of three sprites. The parameters live in one static instance. Init replaces that
 * instance and restarts the drain, but does nothing before tutorial step 10.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaterHole : MonoBehaviour
{
    public Text numText;

    public WaterHoleTips waterHoleTips;

    public Text infoText;

    public Sprite[] WaterHoleSArray;


    public class WaterHoleParams
    {
        public decimal water_pool;
        public float water_consume_interval;
        public float fruit_water_consume_speed;
        public float grass_water_consume_speed;
    }
    /// <summary>
    /// Shared across all instances. GetParamsInstance creates an empty one if Init has not supplied
    /// it.
    /// </summary>
    static WaterHoleParams _params;
    public static WaterHoleParams GetParamsInstance()
    {
        if (_params == null)
        {
            _params = new WaterHoleParams();
        }
        return _params;
    }
    /// <summary>
    /// 水的锅，整个逻辑从这里开始
    /// </summary>
    /// <param name="m_params"></param>
    public void Init(WaterHoleParams m_params)
    {
        if (HelpUI.StepNum < HelpUI.HelpState.HelpStep10)
        {
            return;
        }
        _params = m_params;
        // Cancels any previous drain loop, so a repeated Init does not run two timers.
        LeanTween.cancel(gameObject);
        SetData(_params.water_pool);
        CheckConsumeWater();
    }
    /// <summary>
    /// 每隔一段时间扣一次水
    /// </summary>
    void CheckConsumeWater()
    {
        // The loop starts only if the pool covers one charge now. Inside, the charge is recomputed
        // on every tick, because apple and grass counts change. When the pool can't pay, the timer
        // is cancelled.
        if (_params.water_pool >= GetConsumeWater())
        {
            LeanTween.delayedCall(gameObject, _params.water_consume_interval, delegate ()
            {
                decimal consumeWater = GetConsumeWater();
                if (_params.water_pool >= consumeWater)
                {
                    _params.water_pool -= consumeWater;
                    EffectsManager.GetInstance().PlaySubWaterTextEffect(transform, (float)consumeWater);
                }
                else
                {
                    LeanTween.cancel(gameObject);
                }
                SetData(_params.water_pool);
            }).setRepeat(-1);
        }
    }
    public decimal GetConsumeWater()
    {

        // Example: 3 immature apples at 2 plus 4 grass at 0.5 costs 8 per interval.
        return (decimal)(GameMain.GetInstance().GetImmatureAppleNum() * _params.fruit_water_consume_speed + GameMain.GetInstance().GetGrassCount() * _params.grass_water_consume_speed);
    }
    public void OpenTips()
    {
        LeanTween.cancel(waterHoleTips.gameObject);
        waterHoleTips.gameObject.SetActive(true);
        // Cancelling first keeps an older hide timer from closing the tips early. They then stay
        // up for 3 seconds.
        LeanTween.delayedCall(waterHoleTips.gameObject, 3f, delegate ()
        {
            waterHoleTips.gameObject.SetActive(false);
        });

    }
    public void SetData(decimal _num)
    {
        numText.text = Constant.WaterNumFormat(_num);

        // Apples grow only while the given amount covers one charge.
        if (GetConsumeWater() > _num)
        {
            GameMain.GetInstance().StopGrowAllApples();
        }
        else
        {
            GameMain.GetInstance().StartGrowAllApples();
        }


        waterHoleTips.waterNumText.text = "剩余水滴：" + Constant.WaterNumFormat(_num);
        // This check uses the stored pool, not _num. Pools under 1000 show zero growth time.
        if (_params.water_pool >= 1000)
        {
            // Shown time is how long the pool lasts at the current consumption.
            waterHoleTips.timeText.text = "可供生长时长：" + Constant.FormatTime((float)GetWaterRemainingUseTime());
        }
        else
        {
            waterHoleTips.timeText.text = "可供生长时长：" + Constant.FormatTime(0f);
        }
        if (GameMain.GetInstance().HasWaterForApplesGrow())
        {
            // Sprite index 2 is used when apples have water to grow, 0 when the amount is empty,
            // and 1 otherwise.
            gameObject.GetComponent<Image>().sprite = WaterHoleSArray[2];
        }
        else if (_num <= 0)
        {
            gameObject.GetComponent<Image>().sprite = WaterHoleSArray[0];
        }
        else
        {
            gameObject.GetComponent<Image>().sprite = WaterHoleSArray[1];
        }
    }
    public void ShowNoWaterTips()
    {
        infoText.text = "<b><size=50>水滴不足已停止生长！</size></b>\n可在草地、奖励页、转盘内\n获得大量水滴！";
    }

    /// <summary>
    /// 水可以用多久
    /// </summary>
    /// <returns></returns>
    public decimal GetWaterRemainingUseTime()
    {
        decimal consume = GetConsumeWater();
        if (consume != decimal.Zero)
        {
            // Pool × interval ÷ charge, e.g. 800 × 60 ÷ 8 = 6000. With zero consumption the result
            // is 0.
            return _params.water_pool * ((decimal)_params.water_consume_interval / consume);
        }
        return decimal.Zero;
    }
    public void RefreshUI(JSONObject jo)
    {

    }
}
