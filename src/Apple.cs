/*
 * Moves one apple on the tree through growth stages defined in the game config, ending in a ripe
 * state that can be harvested. SetData works out the stage from the grow time it receives, and
 * AddGrowTime and RipeNow both call it. It shows that stage through ChangeState and restarts a
 * countdown that moves the apple up a stage when the stage's time runs out. A click either
 * advances the tutorial, starts a harvest request, reports that growth has stopped, or briefly
 * shows the timer bar. StopGrow cancels the countdown and sets a stopped flag, which StartGrow
 * clears.
 */
using System;
using SimpleFramework;
using UnityEngine;
using UnityEngine.UI;

public class Apple : Fruit
{
    [HideInInspector] public Image imageApple;

    /// <summary>
    /// Accumulated grow time. The countdown adds one to it on each tick, and the water and ripen
    /// calculations measure from it.
    /// </summary>
    public float growTime;
    /// <summary>
    /// Cumulative grow time at which the current stage ends. ChangeState sets it, and sets -1 when
    /// ripe so RefreshTimeBar starts no countdown.
    /// </summary>
    public float nextGrowSumTime;
    public AppleTimeBar timeBar;

    /// <summary>
    /// Current stage. ChangeState only displays a stage, so callers assign this field before
    /// calling it.
    /// </summary>
    public Fruit.GrowState GROW_STATE;

    //  每个苹果各个状态
    public Sprite[] appleSArray;

    /// <summary>
    /// Item this apple was last set from. Its pos identifies the apple in harvest requests, and
    /// AddGrowTime copies it.
    /// </summary>
    private GameData.FruitsItem fItem;

    /// <summary>
    /// Set by StopGrow and cleared by StartGrow. While it is set, clicking an unripe apple shows a
    /// toast instead of the timer bar.
    /// </summary>
    private bool isStopGrow;

    /// <summary>
    /// Light effects spawned on ripening. A non-null light1 stops ChangeState from spawning them
    /// twice.
    /// </summary>
    public GameObject light1;
    private GameObject light2;

    // Start is called before the first frame update
    private void Start()
    {
        // Routes every button click on this apple through OnClickApple.
        GetComponent<Button>().onClick.AddListener(delegate { OnClickApple(); });
    }

    public void OnClickApple()
    {
        // During tutorial step 6 the click only advances the tutorial to step 7 and does nothing
        // to the apple.
        if (HelpUI.StepNum == HelpUI.HelpState.HelpStep6)
        {
            HelpUI.GetInstance().CloseALL();
            HelpUI.GetInstance().CheckHelp(HelpUI.HelpState.HelpStep7);
            return;
        }

        if (GROW_STATE == GrowState.RIPE)
        {
            Harvest();
        }
        else
        {
            if (isStopGrow)
            {
                GameCtrl.GetInstance().OpenToastUI("水量不足，苹果已停止生长！");
            }
            else
            {
                if (GROW_STATE < GrowState.RIPE)
                {
                    ShowTimeBar();
                }
            }
        }
    }

    //成熟时候收获苹果的时候执行
    public void Harvest()
    {
        // Asks the server for the sale price and bag count for this apple's position. The collect
        // dialog opens only on a zero response code.
        JSONObject reqJo = new JSONObject();
        reqJo.AddField("pos", fItem.pos);
        MySentManager.GetInstance().PostRequest("game/fruit/gain/info", reqJo,
            delegate(JSONObject jo)
            {
                if (jo["code"].ToInt() == 0)
                {
                    var uiParams = AppleCollectUI.GetParamsInstance();
                    uiParams.fruitPrice = jo["data"]["fruit_price"].ToFloat();
                    uiParams.caskNum = jo["data"]["bag_count"].ToInt();
                    uiParams.pos = fItem.pos;
                    // Runs when the collect dialog closes. Close types other than the two handled
                    // here leave the apple unchanged.
                    uiParams._closeHandler = delegate(AppleCollectUI.AppleCollectUICloseType rt, JSONObject treeJo)
                    {
                        Debug.Log("---------------------OpenAppleCollectUI succ " + rt + " treeJo  " + treeJo);
                        switch (rt)
                        {
                            case AppleCollectUI.AppleCollectUICloseType.sellSuccess:
                            {
                                // Read before the flight starts, because the coin counter and the
                                // text effect use it only once the flight finishes.
                                float price = uiParams.fruitPrice;
                                // ChangeState does not set the stage field, so it is reset here
                                // first. A sold apple restarts at the first stage.
                                GROW_STATE = Fruit.GrowState.GROW1;
                                ChangeState(Fruit.GrowState.GROW1);
                                GameMain.GetInstance().RefreshAllUI(treeJo, 2.1f); // 更新金币
                                EffectsManager.GetInstance().PlayFlyAppleOrCoin(transform.position, true,
                                    delegate
                                    {
                                        GameMain.GetInstance()
                                            .PlayCoinNumTextJumpAnimation((decimal)price, () => { });
                                        EffectsManager.GetInstance().PlayAddCoinTextEffect(this.transform, price);
                                    });
                                break;
                            }
                            case AppleCollectUI.AppleCollectUICloseType.saveCaskSuccess:
                            {
                                // Saving to the cask always counts as a single apple for the
                                // counter and the text effect.
                                int appleNum = 1;
                                GROW_STATE = Fruit.GrowState.GROW1;
                                ChangeState(Fruit.GrowState.GROW1);
                                GameMain.GetInstance().RefreshAllUI(treeJo, 2.1f); // 更新金币
                                EffectsManager.GetInstance().PlayFlyAppleOrCoin(transform.position, false,
                                    delegate
                                    {
                                        GameMain.GetInstance()
                                            .PlayAppleNumTextJumpAnimation(appleNum, () => { });
                                        EffectsManager.GetInstance().PlayAddAppleTextEffect(this.transform, appleNum);
                                    });
                                break;
                            }
                        }
                    };

                    GameCtrl.GetInstance().OpenAppleCollectUI(uiParams);
                }
                else
                {
                    // A non-zero code and a transport error both just refresh the whole UI with no
                    // tree data.
                    GameMain.GetInstance().RefreshAllUI(null);
                }
            }, delegate(string error)
            {
                Debug.LogError("FRUIT_GAIN_INFO error：" + error);
                GameMain.GetInstance().RefreshAllUI(null);
            });
    }


    public void SetData(GameData.FruitsItem fi)
    {
        fItem = fi;
        growTime = fi.grow_time;
        // The old stage is kept so the change effect plays only when the new grow time crosses a
        // stage boundary.
        GrowState old_grow_state = GROW_STATE;
        GROW_STATE = GrowTimeToGrowState(fi.grow_time);
        if (GROW_STATE != old_grow_state)
        {
            EffectsManager.GetInstance().PlayAppleChangeEffect(transform.position, () => { });
        }
        // Applied even when the stage is unchanged, so nextGrowSumTime is recomputed before
        // RefreshTimeBar reads it.
        ChangeState(GROW_STATE);

        RefreshTimeBar(fi.grow_time);
    }

    public void StartGrow()
    {
        // Only clears the flag. The countdown stays cancelled until SetData runs again.
        isStopGrow = false;
    }

    public void StopGrow()
    {
        // Cancels the countdown on the apple and any pending delayed hide on the bar, so neither
        // fires after growth stops.
        LeanTween.cancel(gameObject);
        LeanTween.cancel(timeBar.gameObject);
        CloseTimeBar();
        isStopGrow = true;
    }

    private void RefreshTimeBar(float m_growTime = -1f)
    {
        // The previous countdown is cancelled first so that only one timer drives growTime.
        LeanTween.cancel(gameObject);
        if (m_growTime == -1f)
        {
            m_growTime = growTime;
        }

        // Time left in the current stage. For example, a stage ending at 30 with growTime 25
        // counts down 5. Ripe apples have nextGrowSumTime -1, so remainTime is negative and no
        // timer starts.
        var remainTime = nextGrowSumTime - growTime;
        if (remainTime <= 0f) return;
        GetGrowTime((int)GROW_STATE);

        // The label and progress bar measure against the full ripening time, not the current
        // stage.
        float fullTime = GameMain.GetInstance().GetGameData().config.fruit_grow_time;
        Constant.CountDownTimer(gameObject, remainTime, delegate(float t)
        {
            // Each tick shows the time left until fully ripe, adds one to growTime, and sets the
            // bar to growTime divided by the full time.
            timeBar.timeText.text = Constant.FormatTime(fullTime - growTime) + "后成熟";
            growTime++;
            var value = growTime / fullTime;
            timeBar.progressBar.value = value;
            // When the stage countdown reaches zero, the apple moves up one stage and a new
            // countdown starts for the next stage.
            if (t == 0f && GROW_STATE < Fruit.GrowState.RIPE)
            {
                GrowChangeState();
                RefreshTimeBar();
            }
        });
    }

    //  时间转成grow_state
    public Fruit.GrowState GrowTimeToGrowState(float time)
    {
        // Walks the cumulative stage ends and returns the first stage whose end lies beyond time.
        // With stage times 10, 20, 30 and time 25, the ends are 10 then 30, so stage index 1 is
        // returned. Any time at or past the total of all stages counts as ripe.
        var gcList = GameMain.GetInstance().GetGameData().config.fruit_config;
        var beforeTime = 0f;
        for (int i = 0; i < gcList.Count; i++)
        {
            beforeTime += gcList[i].time;
            if (time < beforeTime)
            {
                return (Fruit.GrowState)i;
            }
        }

        return Fruit.GrowState.RIPE;
    }

    private void ShowTimeBar()
    {
        if (GROW_STATE < GrowState.RIPE)
        {
            // Cancelling first restarts the two-second window on repeated clicks, so an earlier
            // delayed call cannot hide the bar early.
            LeanTween.cancel(timeBar.gameObject);
            OpenTimeBar();
            LeanTween.delayedCall(timeBar.gameObject, 2f, () => { CloseTimeBar(); });
        }
    }

    private void OpenTimeBar()
    {
        timeBar.gameObject.SetActive(true);
    }

    private void CloseTimeBar()
    {
        timeBar.gameObject.SetActive(false);
    }

    //还需要加速的水量
    public decimal GetNeedWaterAccelerate(decimal accelerate_duration = 0)
    {
        // Water is proportional to the share of full ripening time still remaining, scaled by the
        // configured water total.
        if (accelerate_duration > decimal.Zero)
        {
            // A requested duration is capped at the time left to ripen. With full time 100,
            // growTime 60 and 50 water, a duration of 60 is capped to 40 and costs 40 / 100 * 50 =
            // 20.
            decimal over_time = (decimal)(GameMain.GetInstance().GetGameData().config.fruit_grow_time - growTime);
            if (over_time < accelerate_duration)
            {
                accelerate_duration = over_time;
            }

            return accelerate_duration / (decimal)GameMain.GetInstance().GetGameData().config.fruit_grow_time *(decimal)GameMain.GetInstance().GetGameData().config.fruit_grow_water_count;
        }

        // With no duration, the whole remaining time is used, so the same numbers give (100 - 60)
        // / 100 * 50 = 20. The subtraction and division happen in float before conversion to
        // decimal.
        return ((decimal)((GameMain.GetInstance().GetGameData().config.fruit_grow_time - growTime) /
                          GameMain.GetInstance().GetGameData().config.fruit_grow_time) *
                   (decimal)GameMain.GetInstance().GetGameData().config.fruit_grow_water_count);
    }

    public void RipeNow()
    {
        // Adds exactly the time left until the sum of the stage durations before RIPE.
        decimal needAddTime = (decimal)(GetBeforeSumTime((int)GrowState.RIPE) - growTime);
        // Goes through AddGrowTime so the stage, visuals and countdown all update as for any other
        // time change.
        AddGrowTime(needAddTime);
    }

    public void AddGrowTime(decimal s)
    {
        growTime += (float)s;
        // A fresh item keeps the same position, so SetData redoes stage detection, effects and the
        // countdown from the new total.
        GameData.FruitsItem fi = new GameData.FruitsItem();
        fi.pos = fItem.pos;
        fi.grow_time = growTime;
        SetData(fi);
    }

    //苹果变化形态
    public void GrowChangeState()
    {
        // Steps up exactly one stage and plays the level-up sound. A ripe apple is left as it is.
        if (GROW_STATE < GrowState.RIPE)
        {
            EffectsManager.GetInstance().PlayAppleChangeEffect(transform.position, () => { });
            if (GROW_STATE < GrowState.RIPE)
            {
                GROW_STATE = GROW_STATE + 1;
                AudioCtrl.GetInstance().PlayAppleLevelupAudio();
            }

            ChangeState(GROW_STATE);
        }
    }

    public void ChangeState(Fruit.GrowState gs)
    {
        gameObject.SetActive(true);
        if (gs < GrowState.RIPE)
        {
            // A stage ends at its start plus its duration. With stage times 10 and 20, stage index
            // 1 ends at 10 + 20 = 30.
            nextGrowSumTime = GetBeforeSumTime((int)gs) + GetGrowTime((int)gs);
        }
        else
        {
            nextGrowSumTime = -1f;
        }

        // Sprites are indexed by stage number, so appleSArray needs one entry per stage, including
        // ripe.
        imageApple.GetComponent<Image>().sprite = appleSArray[(int)gs];
        imageApple.GetComponent<Image>().SetNativeSize();
        switch (gs)
        {
            case Fruit.GrowState.GROW1:
            {
                imageApple.gameObject.transform.localScale = Vector3.one;
                imageApple.GetComponent<Image>().color = Color.white;
                // Unripe stages remove any ripe lights and drop the apple from the ripe list.
                ClearLight();
                break;
            }
            case Fruit.GrowState.GROW2:
            {
                imageApple.gameObject.transform.localScale = Vector3.one * 0.8f;
                imageApple.GetComponent<Image>().color = Color.white;
                ClearLight();
                break;
            }
            case Fruit.GrowState.GROW3:
            {
                imageApple.gameObject.transform.localScale = Vector3.one;
                imageApple.GetComponent<Image>().color = Color.white;
                ClearLight();
                break;
            }
            case Fruit.GrowState.GROW4:
            {
                imageApple.gameObject.transform.localScale = Vector3.one;
                imageApple.GetComponent<Image>().color = Color.white;
                ClearLight();
                break;
            }
            case Fruit.GrowState.RIPE:
            {
                // The light check keeps a repeated ripe call from spawning a second pair of
                // lights. The apple image is made transparent so only the lights show.
                if (light1 == null)
                {
                    imageApple.gameObject.transform.localScale = Vector3.one;
                    CloseTimeBar();
                    light1 = EffectsManager.GetInstance().PlayBigAppleLight1Effect(transform, () => { });
                    light2 = EffectsManager.GetInstance().PlayBigAppleLight2Effect(transform, () => { });
                    imageApple.GetComponent<Image>().color = Color.clear;
                }

                // Registered on every ripe call, including repeats.
                GameMain.GetInstance().AddRipeAppleList(this);
                break;
            }
        }
    }

    private void ClearLight()
    {
        GameMain.GetInstance().RemoveRipeAppleList(this);
        if (light1 != null)
        {
            // DestroyImmediate removes the lights within this call rather than at the end of the
            // frame.
            DestroyImmediate(light1);
        }

        if (light2 != null)
        {
            DestroyImmediate(light2);
        }
    }

    public float GetGrowTime(int gs)
    {
        // Stage indices beyond the config list contribute zero time.
        if (gs > GameMain.GetInstance().GetGameData().config.fruit_config.Count - 1)
        {
            return 0f;
        }

        return GameMain.GetInstance().GetGameData().config.fruit_config[gs].time;
    }

    //获取前面状态机的总时间
    private float GetBeforeSumTime(int gs)
    {
        // Sums the durations of all stages before gs. With times 10, 20, 30 and gs 2 the result is
        // 30. A gs past the end of the list sums the whole list.
        var configList = GameMain.GetInstance().GetGameData().config.fruit_config;
        var sumTime = 0f;
        for (int i = 0; i < configList.Count; i++)
        {
            if (i < gs)
            {
                sumTime += configList[i].time;
            }
            else
            {
                return sumTime;
            }
        }

        return sumTime;
    }
}
