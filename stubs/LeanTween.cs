// Replacement for the LeanTween tweening library (no registry serves it): the calls the game makes,
// run in the engine's frame loop by a hidden runner behaviour.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LTDescr
{
    internal GameObject owner;
    internal float time;
    internal float elapsed;
    internal int repeat = 1;
    internal bool cancelled;
    internal Action<float> apply;
    internal float from;
    internal float to = 1f;
    private Action<float> _onUpdate;
    private Action _onComplete;

    /// <summary>
    /// How many times the tween runs; -1 for ever.
    /// </summary>
    public LTDescr setRepeat(int count)
    {
        repeat = count;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        _onComplete = onComplete;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        _onUpdate = onUpdate;
        return this;
    }

    /// <summary>
    /// Advances the tween; false once it is over.
    /// </summary>
    internal bool Tick(float deltaTime)
    {
        elapsed += deltaTime;
        do
        {
            if (cancelled || owner == null) return false;
            float progress = time <= 0f ? 1f : Mathf.Clamp(elapsed / time, 0f, 1f);
            apply?.Invoke(progress);
            _onUpdate?.Invoke(from + (to - from) * progress);
            if (progress < 1f) return true;
            _onComplete?.Invoke();
            if (cancelled || (repeat != -1 && --repeat <= 0)) return false;
            elapsed = time > 0f ? elapsed - time : 0f;
        } while (time > 0f && elapsed >= time);
        return true;
    }
}

public static class LeanTween
{
    private static readonly List<LTDescr> Tweens = new List<LTDescr>();
    private static GameObject _runner;

    private class Runner : MonoBehaviour
    {
        private void Update()
        {
            foreach (LTDescr tween in Tweens.ToArray())
            {
                if (!tween.Tick(Time.deltaTime)) Tweens.Remove(tween);
            }
        }
    }

    private static LTDescr Add(GameObject owner, float time, Action<float> apply = null)
    {
        if (_runner == null)
        {
            Tweens.Clear();
            _runner = new GameObject("~LeanTween");
            _runner.AddComponent<Runner>();
        }
        var tween = new LTDescr { owner = owner, time = time, apply = apply };
        Tweens.Add(tween);
        return tween;
    }

    public static LTDescr delayedCall(GameObject owner, float delay, Action onComplete)
    {
        return Add(owner, delay).setOnComplete(onComplete);
    }

    /// <summary>
    /// Tweens a number from one value to another; setOnUpdate receives it.
    /// </summary>
    public static LTDescr value(GameObject owner, float from, float to, float time)
    {
        LTDescr tween = Add(owner, time);
        tween.from = from;
        tween.to = to;
        return tween;
    }

    public static void cancel(GameObject owner)
    {
        foreach (LTDescr tween in Tweens.ToArray())
        {
            if (tween.owner == owner)
            {
                tween.cancelled = true;
                Tweens.Remove(tween);
            }
        }
    }

    public static LTDescr LeanScale(this GameObject go, Vector3 to, float time)
    {
        Vector3 from = go.transform.localScale;
        return Add(go, time, p => go.transform.localScale = Vector3.Lerp(from, to, p));
    }

    public static LTDescr LeanMove(this Transform t, Vector3 to, float time)
    {
        Vector3 from = t.position;
        return Add(t.gameObject, time, p => t.position = Vector3.Lerp(from, to, p));
    }
}
