/*
 * Runs the farm's main screen. Start wires the fixed buttons and logs in, and each successful
 * game/info reply is applied by ApplyGameData, which pushes server values into the apples, drops,
 * sun heaps, water hole, launchers, bars and the shared parameter objects of AccelerateSunUI and
 * CaskUI. Other components call the rest through GetInstance: counting unripe apples or shown
 * weeds, finding the first drop or heap with room, spreading water or sun across them in order,
 * and animating the counters. gameData is null until the first reply is applied, so the counter
 * animations need a load first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 农场主场景，游戏从这里开始
/// </summary>
public class GameMain : MonoBehaviour
{
    public Apple[] appleArray;
    public WaterHole waterHole;
    public WaterDrop[] waterDrop;
    public WaterLauncher waterLauncher;
    public SunLauncher sunLauncher;
    public BigSunshine[] bigSunshineArray;
    public Weeds[] weedsArray;
    public BarIconAndNum coinBar;
    public BarIconAndNum appleBar;
    public Button accelerateSunBtn;
    public Button caskBtn;
    public Button accountCancellationBtn;
    public GameObject redDotAccelerateSun;

    private static GameMain _instance;
    private GameData gameData;
    /// <summary>
    /// Tells the first applied reply apart; only that one fast-loads water and may resume the
    /// tutorial.
    /// </summary>
    private bool isLoaded;
    /// <summary>
    /// Kept free of duplicates by AddRipeAppleList.
    /// </summary>
    private List<Apple> ripeAppleList = new List<Apple>();

    public static GameMain GetInstance()
    {
        return _instance;
    }

    void Awake()
    {
        _instance = this;
    }

    void Start()
    {
        accelerateSunBtn.onClick.AddListener(() => { GameCtrl.GetInstance().OpenAccelerateSunUI(); });
        caskBtn.onClick.AddListener(() => { GameCtrl.GetInstance().OpenCaskUI(); });
        accountCancellationBtn.onClick.AddListener(() => { GameCtrl.GetInstance().OpenAccountCancellationUI(); });
        waterHole.GetComponent<Button>().onClick.AddListener(() => { waterHole.OpenTips(); });

        // 转盘数据的监听要在登录前注册
        TurntableDataManager.GetInstance();
        // Login's result is not passed on; RefreshAllUI fetches game/info itself.
        MySentManager.GetInstance().Login(() => { RefreshAllUI(); });
    }

    public GameData GetGameData()
    {
        return gameData;
    }

    /// <summary>
    /// Whatever jo the caller hands in, the reply of game/info is what refreshes.
    /// </summary>
    public void RefreshAllUI(JSONObject jo = null, float delay = 0f)
    {
        // The request starts from a LeanTween timer on this object, delay seconds after the call.
        LeanTween.delayedCall(gameObject, delay, () =>
        {
            MySentManager.GetInstance().PostRequest("game/info", new JSONObject(), reply =>
            {
                if (reply["code"].ToInt() == 0)
                {
                    // Only code 0 applies data; other codes and request errors are just logged,
                    // and the state already shown stays as it is.
                    ApplyGameData(JsonUtility.FromJson<GameData>(reply["data"].ToString()));
                }
                else
                {
                    Debug.LogError("game/info error: " + reply["msg"]);
                }
            }, error =>
            {
                Debug.LogError("game/info error: " + error);
            });
        });
    }

    private void ApplyGameData(GameData data)
    {
        // Captured before isLoaded is set, so only the first reply actually applied counts as the
        // first load, even if earlier requests failed.
        bool isFirstLoad = !isLoaded;
        isLoaded = true;
        gameData = data;
        var root = data.root;
        var config = data.config;

        // Bounded by both lengths: with 6 apples and 4 fruits, apples 4 and 5 keep their previous
        // state.
        for (int i = 0; i < appleArray.Length && i < data.fruits.Count; i++)
        {
            appleArray[i].imageApple = appleArray[i].GetComponent<Image>();
            appleArray[i].SetData(data.fruits[i]);
        }
        foreach (WaterDrop drop in waterDrop)
        {
            // Runs on every reply, so each refresh re-initialises every drop and heap with the
            // configured capacity.
            drop.Init(config.water_drop_capacity);
            drop.AddWater(0, false);
        }
        foreach (BigSunshine heap in bigSunshineArray)
        {
            heap.Init(config.sun_heap_max);
            heap.AddSunshine(0);
        }

        // HasWaterForApplesGrow later reads water_pool from this same parameter instance.
        var holeParams = WaterHole.GetParamsInstance();
        holeParams.water_pool = root.water_pool;
        holeParams.water_consume_interval = config.water_consume_interval;
        holeParams.fruit_water_consume_speed = config.fruit_water_consume_speed;
        holeParams.grass_water_consume_speed = config.grass_water_consume_speed;
        waterHole.Init(holeParams);

        // isFastLoad is true only for the first applied reply.
        waterLauncher.StartContinuaCreateWater(new WaterLauncher.WaterLauncherParams
        {
            water_day_capacity = config.water_day_capacity,
            water_drop_max = config.water_drop_max,
            water_drop_capacity = config.water_drop_capacity,
            water_day_count = root.water_day_count,
            water_product_interval = config.water_product_interval,
            water_product_speed = config.water_product_speed,
            ts_server = root.ts,
            water_incr_time = root.water_incr_time,
            isFastLoad = isFirstLoad
        });
        sunLauncher.StartContinuaCreateSun();

        // Shows the balance: total_gold 500 and used_gold 120 display 380.
        coinBar.SetText((root.total_gold - root.used_gold).ToString());
        appleBar.SetText(root.fruit_count.ToString());

        var sunParams = AccelerateSunUI.GetParamsInstance();
        sunParams.water_pool = root.water_pool;
        sunParams.fruit_mature_day_free_times = config.fruit_mature_day_free_times;
        sunParams.fruit_accelerate_day_free_times = config.fruit_accelerate_day_free_times;
        sunParams.fruit_accelerate_duration = config.fruit_accelerate_duration;
        sunParams.fruit_mature_interval = config.fruit_mature_interval;
        sunParams.fruit_accelerate_interval = config.fruit_accelerate_interval;
        sunParams.fruit_grow_time = config.fruit_grow_time;
        sunParams.fruit_grow_water_count = config.fruit_grow_water_count;
        // Refreshed even while hidden, so the panel matches the new parameters when opened.
        GameCtrl.GetInstance().accelerateSunUI.GetComponent<AccelerateSunUI>().RefreshData();

        var caskParams = CaskUI.GetParamsInstance();
        caskParams.cask_count = root.beg_count;
        caskParams.fruit_count = root.fruit_count;
        caskParams.fruit_price = root.fruit_price;

        // 新手引导未完成时从保存的步骤继续
        if (isFirstLoad && HelpUI.StepNum < HelpUI.HelpState.HelpStep10)
        {
            HelpUI.GetInstance().CheckHelp(HelpUI.StepNum);
        }
    }

    public void AddRipeAppleList(Apple apple)
    {
        if (!ripeAppleList.Contains(apple))
        {
            ripeAppleList.Add(apple);
        }
    }

    public void RemoveRipeAppleList(Apple apple)
    {
        ripeAppleList.Remove(apple);
    }

    public int GetImmatureAppleNum()
    {
        int num = 0;
        foreach (Apple apple in appleArray)
        {
            // Counts every apple that is not RIPE, stopped ones included.
            if (apple.GROW_STATE != Fruit.GrowState.RIPE)
            {
                num++;
            }
        }
        return num;
    }

    public void StopGrowAllApples()
    {
        foreach (Apple apple in appleArray)
        {
            apple.StopGrow();
        }
        waterHole.ShowNoWaterTips();
        waterHole.infoText.gameObject.SetActive(true);
    }

    public void StartGrowAllApples()
    {
        foreach (Apple apple in appleArray)
        {
            apple.StartGrow();
        }
        waterHole.infoText.gameObject.SetActive(false);
    }

    public bool HasWaterForApplesGrow()
    {
        decimal pool = WaterHole.GetParamsInstance().water_pool;
        // pool > 0 matters when consumption is zero: an empty pool then still counts as having no
        // water.
        return pool > 0 && pool >= waterHole.GetConsumeWater();
    }

    public int GetGrassCount()
    {
        int num = 0;
        foreach (Weeds weeds in weedsArray)
        {
            // Weeds are counted by whether they are shown, not by any stored count.
            if (weeds.gameObject.activeInHierarchy)
            {
                num++;
            }
        }
        return num;
    }

    public WaterDrop GetWaterdropDefault()
    {
        foreach (WaterDrop drop in waterDrop)
        {
            // Returns the first drop with room in array order, or null when all are full.
            if (!drop.IsMax())
            {
                return drop;
            }
        }
        return null;
    }

    public BigSunshine GetBigSunshineDefault()
    {
        foreach (BigSunshine heap in bigSunshineArray)
        {
            if (!heap.IsMax())
            {
                return heap;
            }
        }
        return null;
    }

    /// <summary>
    /// Pours into the drops in order; full ones are skipped.
    /// </summary>
    public void AddWaterDrop(float num)
    {
        // num becomes what AddWater returns as the amount left to pour; the loop stops once that
        // reaches zero, and whatever remains after the last drop is not added anywhere.
        foreach (WaterDrop drop in waterDrop)
        {
            if (num <= 0f)
            {
                break;
            }
            if (!drop.IsMax())
            {
                num = drop.AddWater(num);
            }
        }
    }

    /// <summary>
    /// Same carry-over as AddWaterDrop, applied to the sun heaps.
    /// </summary>
    public void AddSunHeap(float num)
    {
        foreach (BigSunshine heap in bigSunshineArray)
        {
            if (num <= 0f)
            {
                break;
            }
            if (!heap.IsMax())
            {
                num = heap.AddSunshine(num);
            }
        }
    }

    public void ShowRedDotAccelerateSun()
    {
        redDotAccelerateSun.SetActive(true);
    }

    public void HideRedDotAccelerateSun()
    {
        redDotAccelerateSun.SetActive(false);
    }

    /// <summary>
    /// The text counts from "from" to "from + jump" in about a second.
    /// </summary>
    public void NumTextJumpAnimation(Text text, decimal from, decimal jump, Action onComplete)
    {
        LeanTween.value(text.gameObject, 0f, 1f, 1f).setOnUpdate(t =>
        {
            // Each update shows a rounded value: from 100 with jump 50, t 0.5 reads 125.
            text.text = Math.Round(from + jump * (decimal)t).ToString();
        }).setOnComplete(() =>
        {
            // Set explicitly so the text ends exactly on from + jump, whatever t the last update
            // had.
            text.text = Math.Round(from + jump).ToString();
            onComplete?.Invoke();
        });
    }

    public void PlayCoinNumTextJumpAnimation(decimal jump, Action onComplete)
    {
        var root = gameData.root;
        // Starts from the balance of the last applied reply, not from the bar's current text.
        NumTextJumpAnimation(coinBar.textNum, root.total_gold - root.used_gold, jump, onComplete);
    }

    public void PlayAppleNumTextJumpAnimation(int jump, Action onComplete)
    {
        NumTextJumpAnimation(appleBar.textNum, gameData.root.fruit_count, jump, onComplete);
    }
}
