/*
 * Spawns falling sunshine on a repeating LeanTween call owned by the launcher's gameObject, once
 * the tutorial has reached step 10. Each sun falls to the height of the heap GameMain returns and
 * is then handed to ToBigSunshine. When no heap is returned, a bubble tip is shown once and the
 * repeat is cancelled until StartContinuaCreateSun runs again.
 */
using UnityEngine;

/// <summary>
/// 阳光发射器
/// </summary>
public class SunLauncher : MonoBehaviour
{
    public Sunshine sunshinePrefab;

    private BubbleTips sunBubbleTips;

    /// <summary>
    /// 阳光发射，开始循环生成掉落的阳光（新手引导完成后）
    /// </summary>
    public void StartContinuaCreateSun()
    {
        if (HelpUI.StepNum < HelpUI.HelpState.HelpStep10)
        {
            return;
        }
        // Cancelling first keeps repeated starts from stacking several repeats.
        StopContinuaCreateSun();
        float interval = GameMain.GetInstance().GetGameData().config.sun_fall_interval;
        LeanTween.delayedCall(gameObject, interval, CreateSun).setRepeat(-1);
    }

    public void CloseSunBubbleTips()
    {
        if (sunBubbleTips != null)
        {
            sunBubbleTips.CloseBubbleTips();
            sunBubbleTips = null;
        }
    }

    void CreateSun()
    {
        GameMain gameMain = GameMain.GetInstance();
        BigSunshine heap = gameMain.GetBigSunshineDefault();
        if (heap == null)
        {
            // 阳光堆都满了：提示一次并停止生产，直到下次刷新
            if (sunBubbleTips == null)
            {
                var heaps = gameMain.bigSunshineArray;
                // The tip sits 100 units above the middle heap; with 3 heaps that is index 1.
                var tipsPos = heaps[heaps.Length / 2].transform.localPosition + Vector3.up * 100f;
                sunBubbleTips = EffectsManager.GetInstance().ShowBubbleTips(tipsPos, "阳光已满", "请及时领取");
            }
            StopContinuaCreateSun();
            return;
        }

        var config = gameMain.GetGameData().config;
        Sunshine sun = Instantiate(sunshinePrefab, transform.parent != null ? transform.parent : transform);
        sun.gameObject.SetActive(true);
        sun.transform.position = transform.position;
        sun.SetData(config.sun_value);
        // 落到阳光堆的高度，再飞进阳光堆
        var to = new Vector3(transform.position.x, heap.transform.position.y, transform.position.z);
        sun.transform.LeanMove(to, config.sun_fall_duration).setOnComplete(() =>
        {
            // The sun may be destroyed before its fall ends.
            if (sun != null)
            {
                sun.ToBigSunshine();
            }
        });
        Debug.Log("----------------CreateSun " + config.sun_value);
    }

    /// <summary>
    /// 停止持续生产
    /// </summary>
    void StopContinuaCreateSun()
    {
        LeanTween.cancel(gameObject);
    }
}
