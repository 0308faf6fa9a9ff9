using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Formatting and small helpers shared by the game scripts.
/// </summary>
public static class Constant
{
    /// <summary>
    /// Water is counted in thousandths: 1500 -> "1.5", 20000 -> "20".
    /// </summary>
    public static string WaterNumFormat(decimal num)
    {
        return (num / 1000m).ToString("0.##", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// "HH:mm:ss"; hours past 24 stay in the hours: 90000 -> "25:00:00".
    /// </summary>
    public static string FormatTime(float seconds)
    {
        long total = seconds > 0f ? (long)Math.Floor(seconds) : 0;
        long hours = total / 3600;
        long minutes = total % 3600 / 60;
        long secs = total % 60;
        return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", hours, minutes, secs);
    }

    /// <summary>
    /// Ticks once a second with the whole seconds still left, the last tick with 0 (3 s: 2, 1, 0).
    /// The seconds are rounded up; LeanTween.cancel(owner) stops it.
    /// </summary>
    public static void CountDownTimer(GameObject owner, float seconds, Action<float> onTick)
    {
        int ticks = Math.Max(1, (int)Math.Ceiling(seconds));
        int left = ticks;
        LeanTween.delayedCall(owner, 1f, () =>
        {
            left--;
            onTick(left);
        }).setRepeat(ticks);
    }

    /// <summary>
    /// Fades every Graphic under go to alpha 0 over time, then calls onComplete.
    /// </summary>
    public static void FadeOut(GameObject go, float time, Action onComplete = null)
    {
        Graphic[] graphics = go.GetComponentsInChildren<Graphic>(true);
        float[] alphas = new float[graphics.Length];
        for (int i = 0; i < graphics.Length; i++)
        {
            alphas[i] = graphics[i].color.a;
        }
        LeanTween.value(go, 1f, 0f, time).setOnUpdate(v =>
        {
            for (int i = 0; i < graphics.Length; i++)
            {
                if (graphics[i] == null) continue;
                Color c = graphics[i].color;
                c.a = alphas[i] * v;
                graphics[i].color = c;
            }
        }).setOnComplete(() =>
        {
            onComplete?.Invoke();
        });
    }

    /// <summary>
    /// "824517" -> Color(0x82/255, 0x45/255, 0x17/255, 1).
    /// </summary>
    public static Color HexToColor(string hex)
    {
        int r = Convert.ToInt32(hex.Substring(0, 2), 16);
        int g = Convert.ToInt32(hex.Substring(2, 2), 16);
        int b = Convert.ToInt32(hex.Substring(4, 2), 16);
        return new Color(r / 255f, g / 255f, b / 255f, 1f);
    }

    /// <summary>
    /// Below 1000 the number, else K, M or G with at most digits decimals (cut, not rounded): 1234 -> "1.23K".
    /// </summary>
    public static string ConvertToKMG(long num, int digits)
    {
        if (num < 1000)
        {
            return num.ToString(CultureInfo.InvariantCulture);
        }
        decimal value = num;
        string unit = "K";
        if (num >= 1000000000L)
        {
            value /= 1000000000m;
            unit = "G";
        }
        else if (num >= 1000000L)
        {
            value /= 1000000m;
            unit = "M";
        }
        else
        {
            value /= 1000m;
        }
        decimal scale = (decimal)Math.Pow(10, Math.Max(0, digits));
        value = Math.Truncate(value * scale) / scale;
        string format = digits > 0 ? "0." + new string('#', digits) : "0";
        return value.ToString(format, CultureInfo.InvariantCulture) + unit;
    }

    /// <summary>
    /// Unix seconds (text) -> local time.
    /// </summary>
    public static DateTime TimeStampToDateTime(string timeStamp)
    {
        long seconds = long.Parse(timeStamp, CultureInfo.InvariantCulture);
        return DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
    }

    public static bool IsNumber(string str)
    {
        return decimal.TryParse(str, NumberStyles.Number, CultureInfo.InvariantCulture, out _);
    }

    public static bool IsNullStr(string str)
    {
        return string.IsNullOrEmpty(str);
    }
}
