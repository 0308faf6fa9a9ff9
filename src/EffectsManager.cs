/*
 * Plays visual feedback by instantiating copies of the prefab fields under this object, or under a
 * given parent, and animating them with LeanTween. Three patterns recur: Fly moves a copy to a
 * target in 0.5 s, PlayEffect leaves one in place for 0.5 s, and ShowNumText floats a +n or -n
 * label 100 units up while fading it over a second. Fly and PlayEffect destroy their copy before
 * calling onComplete. Targets such as the sun button and the coin and apple bars are read from
 * GameMain at call time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 特效管理：每个特效是一个预制体的实例，播放完销毁后回调
/// </summary>
public class EffectsManager : MonoBehaviour
{
    public GameObject waterDropPrefab;
    public GameObject sunPrefab;
    public GameObject coinPrefab;
    public GameObject applePrefab;
    public GameObject appleChangeEffectPrefab;
    public GameObject fullSunshineEffectPrefab;
    public GameObject bigAppleLight1Prefab;
    public GameObject bigAppleLight2Prefab;
    public Text numTextPrefab;
    public BubbleTips bubbleTipsPrefab;

    private const float FLY_TIME = 0.5f;
    private const float EFFECT_TIME = 0.5f;
    private const float TEXT_TIME = 1f;
    private const float TEXT_RISE = 100f;

    /// <summary>
    /// Set in Awake, so GetInstance returns null before that, and a later instance replaces an
    /// earlier one.
    /// </summary>
    private static EffectsManager _instance;

    public static EffectsManager GetInstance()
    {
        return _instance;
    }

    void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// 水滴飞到水池，再显示加的水量
    /// </summary>
    public void DropJumpToHole(Vector3 scale, Vector3 from, Vector3 to, decimal num, Action onComplete)
    {
        Fly(waterDropPrefab, scale, from, to, () =>
        {
            // The number label appears at the hole only after the drop has arrived.
            ShowNumText(to, "+" + Constant.WaterNumFormat(num));
            onComplete?.Invoke();
        });
    }

    public void MoveToAccelerateSunBtn(Vector3 scale, Vector3 from, float value, Action onComplete)
    {
        // Read at call time, so the flight ends wherever the button is now.
        Vector3 to = GameMain.GetInstance().accelerateSunBtn.transform.position;
        Fly(sunPrefab, scale, from, to, () =>
        {
            ShowNumText(to, "+" + value);
            onComplete?.Invoke();
        });
    }

    public void PlayFlyAppleOrCoin(Vector3 from, bool isCoin, Action onComplete)
    {
        BarIconAndNum bar = isCoin ? GameMain.GetInstance().coinBar : GameMain.GetInstance().appleBar;
        // Coins and apples always fly at scale 1; the water and sun flights take their scale from
        // the caller.
        Fly(isCoin ? coinPrefab : applePrefab, Vector3.one, from, bar.transform.position, onComplete);
    }

    public void PlayAppleChangeEffect(Vector3 pos, Action onComplete)
    {
        PlayEffect(appleChangeEffectPrefab, pos, onComplete);
    }

    public void PlayFullSunshineEffect(Action onComplete)
    {
        // Plays at this manager's own position.
        PlayEffect(fullSunshineEffectPrefab, transform.position, onComplete);
    }

    /// <summary>
    /// 成熟苹果的光效，留在苹果下直到苹果销毁它
    /// </summary>
    public GameObject PlayBigAppleLight1Effect(Transform parent, Action onComplete)
    {
        // Unlike Fly and PlayEffect, nothing here destroys this copy; the caller keeps the
        // returned object.
        return AddLight(bigAppleLight1Prefab, parent, onComplete);
    }

    public GameObject PlayBigAppleLight2Effect(Transform parent, Action onComplete)
    {
        return AddLight(bigAppleLight2Prefab, parent, onComplete);
    }

    public void PlayAddCoinTextEffect(Transform target, float num)
    {
        ShowNumText(target.position, "+" + num);
    }

    public void PlayAddAppleTextEffect(Transform target, int num)
    {
        ShowNumText(target.position, "+" + num);
    }

    public void PlayAddWaterDropEffect(Transform target, float num)
    {
        // The cast lets float amounts use the same WaterNumFormat as DropJumpToHole's decimal.
        ShowNumText(target.position, "+" + Constant.WaterNumFormat((decimal)num));
    }

    public void PlaySubWaterTextEffect(Transform target, float num)
    {
        ShowNumText(target.position, "-" + Constant.WaterNumFormat((decimal)num));
    }

    /// <summary>
    /// 气泡提示，放在水滴同一父节点下（GameMain），localPos 即其本地坐标
    /// </summary>
    public BubbleTips ShowBubbleTips(Vector3 localPos, string title, string msg)
    {
        // Instantiated under GameMain rather than under this manager, so localPos is in GameMain's
        // space.
        BubbleTips tips = Instantiate(bubbleTipsPrefab, GameMain.GetInstance().transform);
        tips.gameObject.SetActive(true);
        tips.transform.localPosition = localPos;
        tips.SetInfo(title, msg);
        return tips;
    }

    private void Fly(GameObject prefab, Vector3 scale, Vector3 from, Vector3 to, Action onComplete)
    {
        GameObject go = Instantiate(prefab, transform);
        go.SetActive(true);
        go.transform.position = from;
        go.transform.localScale = scale;
        // The copy is destroyed before onComplete runs, so callbacks get no moving object to use.
        go.transform.LeanMove(to, FLY_TIME).setOnComplete(() =>
        {
            Destroy(go);
            onComplete?.Invoke();
        });
    }

    private void PlayEffect(GameObject prefab, Vector3 pos, Action onComplete)
    {
        GameObject go = Instantiate(prefab, transform);
        go.SetActive(true);
        go.transform.position = pos;
        // The timer is tied to go, so it belongs to the effect object itself.
        LeanTween.delayedCall(go, EFFECT_TIME, () =>
        {
            Destroy(go);
            onComplete?.Invoke();
        });
    }

    private GameObject AddLight(GameObject prefab, Transform parent, Action onComplete)
    {
        GameObject go = Instantiate(prefab, parent);
        go.SetActive(true);
        // Centred on its parent; onComplete fires at once because there is nothing to wait for.
        go.transform.localPosition = Vector3.zero;
        onComplete?.Invoke();
        return go;
    }

    /// <summary>
    /// "+n"/"-n" 上升并淡出后销毁
    /// </summary>
    private void ShowNumText(Vector3 pos, string str)
    {
        Text text = Instantiate(numTextPrefab, transform);
        text.gameObject.SetActive(true);
        text.text = str;
        text.transform.position = pos;
        // The starting colour is captured once so alpha is set from it each update instead of
        // compounding: at t 0.5 the text is 50 units up at half alpha.
        Color color = text.color;
        LeanTween.value(text.gameObject, 0f, 1f, TEXT_TIME).setOnUpdate(t =>
        {
            text.transform.position = pos + Vector3.up * (TEXT_RISE * t);
            text.color = new Color(color.r, color.g, color.b, 1f - t);
        }).setOnComplete(() =>
        {
            Destroy(text.gameObject);
        });
    }
}
