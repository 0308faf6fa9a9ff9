/*
 * Drives the ten-step tutorial. The current step lives in the static StepNum, is read from
 * PlayerPrefs in Awake and saved again on each CheckHelp call, so a restart resumes at the saved
 * step. CheckHelp prepares the scene objects a step needs through GameMain and GameCtrl, fills the
 * info panel from the helpText JSON and moves the hand. Tap steps are advanced by nextBtn, the
 * others by callers of CheckHelp. Reaching step 10 closes the tutorial and refreshes the whole UI.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 新手引导：当前步骤存于 PlayerPrefs，第10步为完成。
/// </summary>
public class HelpUI : MonoBehaviour
{
    public enum HelpState
    {
        HelpStep1 = 1,
        HelpStep2,
        HelpStep3,
        HelpStep4,
        HelpStep5,
        HelpStep6,
        HelpStep7,
        HelpStep8,
        HelpStep9,
        HelpStep10
    }

    public static HelpState StepNum;

    public HelpInfoPanel helpInfoPanel;
    /// <summary>
    /// 点击继续（只在点击步骤有效）
    /// </summary>
    public Button nextBtn;
    public GameObject hand;
    public GameObject shieldBg;
    /// <summary>
    /// HelpText.json: {"1": {"title", "info"}, ...}
    /// </summary>
    public TextAsset helpText;

    private static HelpUI _instance;
    private Action _onLeave;

    public static HelpUI GetInstance()
    {
        return _instance;
    }

    void Awake()
    {
        _instance = this;
        // A missing key gives 1, the first step.
        StepNum = (HelpState)PlayerPrefs.GetInt("HelpStepNum", 1);
    }

    void Start()
    {
        nextBtn.onClick.AddListener(OnClickNext);
    }

    private void OnClickNext()
    {
        // Only tap steps (1, 4, 5, 8, 9) advance here; at step 4 a click calls
        // CheckHelp(HelpStep5). On any other step, step 10 included, the button does nothing.
        if (IsTapStep(StepNum))
        {
            CheckHelp(StepNum + 1);
        }
    }

    private static bool IsTapStep(HelpState step)
    {
        return step == HelpState.HelpStep1 || step == HelpState.HelpStep4 || step == HelpState.HelpStep5
               || step == HelpState.HelpStep8 || step == HelpState.HelpStep9;
    }

    /// <summary>
    /// Shows a step; target is where the hand points (null: the step's own), onLeave runs when the
    /// next step starts.
    /// </summary>
    public void CheckHelp(HelpState step, GameObject target = null, Action onLeave = null)
    {
        Debug.Log("-------------------CheckHelp " + step);
        StepNum = step;
        PlayerPrefs.SetInt("HelpStepNum", (int)step);
        // The previous leave callback is taken out and replaced before it runs. It runs once, when
        // the next step begins, and the new step's callback waits for the following CheckHelp.
        Action leave = _onLeave;
        _onLeave = onLeave;
        if (leave != null)
        {
            leave();
        }

        GameMain gm = GameMain.GetInstance();
        // Any step from 10 up counts as the end, and no text is loaded for it.
        if (step >= HelpState.HelpStep10)
        {
            CloseALL();
            CloseShieldBg();
            // StepNum is 10 now, so the refresh starts the water hole and the launchers.
            gm.RefreshAllUI();
            return;
        }

        GameData data = gm.GetGameData();
        GameObject own = null;
        switch (step)
        {
            case HelpState.HelpStep2:
            {
                // The first drop is initialised with the configured capacity and filled to it.
                WaterDrop drop = gm.waterDrop[0];
                drop.Init(data.config.water_drop_capacity);
                drop.AddWater(data.config.water_drop_capacity, false);
                own = drop.gameObject;
                break;
            }
            case HelpState.HelpStep3:
            {
                BigSunshine heap = gm.bigSunshineArray[0];
                heap.Init(data.config.sun_heap_max);
                heap.AddSunshine(data.config.sun_value);
                own = heap.gameObject;
                break;
            }
            case HelpState.HelpStep4:
                own = gm.accelerateSunBtn.gameObject;
                break;
            case HelpState.HelpStep5:
            case HelpState.HelpStep6:
            {
                // Step 5 ripens the first apple; step 6 again after a reload.
                Apple apple = gm.appleArray[0];
                // Only an unripe apple is ripened, so repeating step 5 or 6 leaves a ripe apple as
                // it is.
                if (apple.GROW_STATE != Fruit.GrowState.RIPE)
                {
                    apple.RipeNow();
                }
                // Step 5 points the hand at the accelerate button, step 6 at the apple.
                own = step == HelpState.HelpStep5 ? gm.accelerateSunBtn.gameObject : apple.gameObject;
                break;
            }
            case HelpState.HelpStep7:
            {
                var uiParams = AppleCollectUI.GetParamsInstance();
                uiParams.fruitPrice = data.root.fruit_price;
                uiParams.caskNum = data.root.beg_count;
                uiParams.pos = data.fruits[0].pos;
                uiParams._closeHandler = delegate { GameMain.GetInstance().RefreshAllUI(); };
                GameCtrl.GetInstance().OpenAppleCollectUI(uiParams);
                own = GameCtrl.GetInstance().appleCollectUI.sellBtn.gameObject;
                break;
            }
            // No own target is set here, so the hand is hidden unless a target is passed.
            case HelpState.HelpStep8:
                GameCtrl.GetInstance().CloseAppleCollectUI();
                break;
            case HelpState.HelpStep9:
                own = gm.caskBtn.gameObject;
                break;
        }

        helpInfoPanel.gameObject.SetActive(true);
        // The JSON key is the step's number as text (HelpStep3 -> "3"), and the whole text asset
        // is parsed on every call.
        helpInfoPanel.SetData(new JSONObject(helpText.text)[((int)step).ToString()]);
        if (helpInfoPanel.clickText != null)
        {
            helpInfoPanel.clickText.text = "点击继续";
            helpInfoPanel.clickText.gameObject.SetActive(IsTapStep(step));
        }

        // A passed target wins over the step's own. With neither, as on step 1 or 8 without a
        // target, the hand is hidden.
        GameObject handTarget = target != null ? target : own;
        if (handTarget != null)
        {
            hand.transform.position = handTarget.transform.position;
            hand.SetActive(true);
        }
        else
        {
            hand.SetActive(false);
        }
    }

    public void CloseALL()
    {
        helpInfoPanel.gameObject.SetActive(false);
        hand.SetActive(false);
    }

    public void OpenShieldBg()
    {
        shieldBg.SetActive(true);
    }

    public void CloseShieldBg()
    {
        shieldBg.SetActive(false);
    }
}
