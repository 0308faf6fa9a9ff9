/*
 * Produces water on a timer into the first drop slot that GameMain reports as available.
 * Production stops when no slot is available. If a timer was running, a "water full" bubble is
 * shown. Each tick adds the production speed until the daily capacity is used up. The first delay
 * accounts for time already elapsed on the server since the last increment.
 */
using UnityEngine;

/// <summary>
/// 水滴发射器
/// </summary>
public class WaterLauncher : MonoBehaviour
{
    public class WaterLauncherParams
    {
        public float water_day_capacity;
        public float water_drop_max;
        public float water_drop_capacity;
        public float water_day_count;

        /// <summary>
        /// 生产间隔
        /// </summary>
        public float water_product_interval;
        /// <summary>
        /// 生产速度
        /// </summary>
        public float water_product_speed;
        /// <summary>
        /// Server time and the last increment time. Their difference is the time already spent
        /// toward the next drop.
        /// </summary>
        public long ts_server;
        public long water_incr_time;
        /// <summary>
        /// 是否短时间跳过（为true时）
        /// </summary>
        public bool isFastLoad;
    }

    [HideInInspector]
    private WaterLauncherParams _params;

    private BubbleTips waterBubbleTips;


    /// <summary>
    /// 水滴发射 ,开始循环生成发射水滴
    /// </summary>
    public void StartContinuaCreateWater(WaterLauncherParams m_Params)
    {
        if (HelpUI.StepNum < HelpUI.HelpState.HelpStep10)
        {
            return;
        }
        _params = m_Params;
        StopContinuaCreateWater();
        // Example: interval 60 with 20 elapsed gives a first drop after 40, then one every 60.
        LeanTween.delayedCall(gameObject, _params.water_product_interval - (_params.ts_server - _params.water_incr_time), delegate ()
        {
            CreateWater();
            LeanTween.delayedCall(gameObject, _params.water_product_interval, delegate ()
            {
                CreateWater();
            }).setRepeat(-1);
        });
    }

    public void CloseWaterBubbleTips()
    {
        if (waterBubbleTips != null)
        {
            // Cancelling tweens on this object also ends the production timer. The bubble
            // reference isn't reset here, so no new bubble is created while it is held.
            LeanTween.cancel(gameObject);
            waterBubbleTips.CloseBubbleTips();
        }
    }

    private WaterDrop lastTempWD;
    void CreateWater()
    {
        //创建一份水滴
        WaterDrop tempWD = GameMain.GetInstance().GetWaterdropDefault();

        // The full bubble appears only when the previous tick found a slot, or on a fast load.
        if (lastTempWD != null || _params.isFastLoad)
        {
            if (tempWD == null)
            {
                var tipsPos = GameMain.GetInstance().waterDrop[1].transform.localPosition + Vector3.up * 100f;
                if (waterBubbleTips == null)
                {
                    waterBubbleTips = EffectsManager.GetInstance().ShowBubbleTips(tipsPos, "水滴已满", "请及时领取");
                }
            }
        }
        lastTempWD = tempWD;

        if (tempWD == null)
        {
            StopContinuaCreateWater();
            return;
        }

        //容量没有满 且 创建的水滴数量没有超过每日上限
        if (_params.water_day_capacity - _params.water_day_count >= _params.water_product_speed && tempWD != null)
        {
            //增加产量
            _params.water_day_count += _params.water_product_speed;
            GameMain.GetInstance().AddWaterDrop(_params.water_product_speed);
        }
    }




    /// <summary>
    /// 停止持续生产
    /// </summary>
    public void StopContinuaCreateWater()
    {
        LeanTween.cancel(gameObject);
    }
}
