/*
 * Shows a fruit market panel: coin and apple counts, the current sale price, and a paged strip of
 * hourly prices. Init stores the given params in a static field shared by every instance, derives
 * the current hour from the server timestamp, and starts the strip on that hour. It turns the
 * reveal-price button on only when some price is not numeric. Left and right buttons move the
 * strip by four entries, clamped so it never runs past either end. Selling all apples and
 * revealing prices through an ad both post to the server; the sale animates the coin count, while
 * the reveal re-runs Init with the returned data.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FruitMarketUI : MonoBehaviour
{
    private Color textColor = Constant.HexToColor("824517");
    private Color textRedColor = Constant.HexToColor("ff4343");

    private Color priceItemBg1Color = Constant.HexToColor("fffadf");
    private Color priceItemBg2Color = Constant.HexToColor("fff4c0");

    public Text coinNumText;
    public Text appleNumText;

    public Text priceNumText;
    private const string priceNumStr = "<color=#ff4343><size=60>{num}</size></color>金币1个";

    public Text priceNumInfoText;
    private const string priceNumInfoStr = "出售全部苹果可获得<color=#ff4343>{num}</color>金币";

    public Text priceTitleText;
    public Text max_avg_priceText;
    private const string max_avg_priceStr = "近7天最高单价：<color=#ff4343>{n}金币</color>";


    public PriceItem[] pricelArray;
    public Button leftBtn;
    public Button rightBtn;
    public Button sellAllBtn;
    public Button showPriceBtn;
    public Button closeBtn;

    public Sprite leftBtnHS;
    public Sprite leftBtnLS;
    public Sprite rightBtnHS;
    public Sprite rightBtnLS;

    public Sprite showPriceBtnHS;
    public Sprite showPriceBtnLS;

    [Serializable]
    public class PriceDataItem
    {
        public string price;
        public int time;
    }

    [Serializable]
    public class FruitMarketUIParams
    {
        public long gold;
        public int fruit_count;
        public float fruit_price;
        public string price_title = "最近12小时苹果价格";
        public PriceDataItem[] price_items;
        public int max_avg_price;
        public long ts;
    }

    /// <summary>
    /// First price entry shown in the leftmost slot; Init does not reset it, so if no entry matches
    /// the current hour the previous page is kept, after clamping.
    /// </summary>
    private int priceIndex = 0;
    [HideInInspector]
    public int nowHour;

    /// <summary>
    /// Static, so the latest params are shared by every instance and outlive the panel;
    /// GetParamsInstance creates an empty one on first use.
    /// </summary>
    private static FruitMarketUIParams _params;

    public static FruitMarketUIParams GetParamsInstance()
    {
        if (_params == null)
        {
            _params = new FruitMarketUIParams();
        }
        return _params;
    }

    void Start()
    {
        leftBtn.onClick.AddListener(() => {
            OnClickLeftBtn();
        });
        rightBtn.onClick.AddListener(() => {
            OnClickRightBtn();
        });
        sellAllBtn.onClick.AddListener(() => {
            OnClickSellAllBtn();
        });
        showPriceBtn.onClick.AddListener(() =>
        {
            OnClickShowPriceBtn();
        });
        closeBtn.onClick.AddListener(() =>
        {
            OnClickCloseBtn();
        });
    }

    /// <summary>
    /// m_params.price_items must be non-null, since the index and button checks read its Length
    /// without a check.
    /// </summary>
    public void Init(FruitMarketUIParams m_params)
    {
        _params = m_params;
        coinNumText.text = m_params.gold.ToString();
        appleNumText.text = Constant.ConvertToKMG(m_params.fruit_count, 2) + "个";
        priceNumText.text = priceNumStr.Replace("{num}", m_params.fruit_price.ToString());
        // The total payout is the float price times the count, e.g. a price of 2.5 and 40 apples
        // show 100.
        priceNumInfoText.text = priceNumInfoStr.Replace("{num}", (m_params.fruit_price * m_params.fruit_count).ToString());
        priceTitleText.text = m_params.price_title;
        max_avg_priceText.text = max_avg_priceStr.Replace("{n}", m_params.max_avg_price.ToString());

        DateTime dateTime = Constant.TimeStampToDateTime(m_params.ts.ToString());
        nowHour = dateTime.Hour;
        InitDefaultPriceIndex();
        RefreshPriceUI();
        CheckShowPriceBtn();
    }

    private void CheckShowPriceBtn()
    {
        // Counts entries whose price text fails Constant.IsNumber; one or more enables the button,
        // its ButtonClickInterval component and the highlighted sprite, otherwise all three are
        // turned off.
        int priceHideNum = 0;
        for (int i = 0; i < _params.price_items.Length; i++)
        {
            Debug.Log(Constant.IsNumber(_params.price_items[i].price));
            if (!Constant.IsNumber(_params.price_items[i].price))
            {
                priceHideNum ++;
            }
        }
        Debug.Log(" priceHideNum  " + priceHideNum);
        if (priceHideNum>0)
        {
            showPriceBtn.GetComponent<ButtonClickInterval>().enabled = true;
            showPriceBtn.interactable = true;
            showPriceBtn.GetComponent<Image>().sprite = showPriceBtnHS;
        }
        else
        {
            showPriceBtn.GetComponent<ButtonClickInterval>().enabled = false;
            showPriceBtn.interactable = false;
            showPriceBtn.GetComponent<Image>().sprite = showPriceBtnLS;
        }
    }

    void InitDefaultPriceIndex()
    {
        // The last entry whose time equals nowHour wins; e.g. nowHour 14 at index 6, with 12 items
        // and 4 slots, gives priceIndex 6, showing entries 6 to 9.
        for (int i = 0; i < _params.price_items.Length; i++)
        {
            if (_params.price_items[i].time == nowHour)
            {
                priceIndex = i;
            }
        }
        Debug.Log("--------------------InitDefaultPriceIndex1 " + priceIndex);
        CheckPriceIndex();
        Debug.Log("--------------------InitDefaultPriceIndex2 " + priceIndex);
    }

    void AddPriceIndex()
    {
        // Steps by four whatever the slot count; from 6 with a limit of 8 the clamp lands on 8.
        priceIndex += 4;
        CheckPriceIndex();
    }

    void SubPriceIndex()
    {
        priceIndex -= 4;
        CheckPriceIndex();
    }

    void CheckPriceIndex()
    {
        rightBtn.GetComponent<Image>().sprite = rightBtnHS;
        leftBtn.GetComponent<Image>().sprite = leftBtnHS;
        rightBtn.interactable = true;
        leftBtn.interactable = true;
        // The upper limit is items minus slots, e.g. 12 items and 4 slots give 8; reaching it
        // disables the right button. When there are fewer items than slots the limit is negative,
        // so the lower check then forces 0 and both buttons end up disabled.
        if (priceIndex >= _params.price_items.Length - pricelArray.Length)
        {
            priceIndex = _params.price_items.Length - pricelArray.Length;
            rightBtn.GetComponent<Image>().sprite = rightBtnLS;
            rightBtn.interactable = false;
        }
        if (priceIndex <= 0)
        {
            priceIndex = 0;
            leftBtn.GetComponent<Image>().sprite = leftBtnLS;
            leftBtn.interactable = false;
        }
    }

    void OnClickLeftBtn()
    {
        SubPriceIndex();
        RefreshPriceUI();
    }

    void OnClickRightBtn()
    {
        AddPriceIndex();
        RefreshPriceUI();
    }

    void SetPriceItemUI(PriceItem pIUI, PriceDataItem pDataI)
    {
        // The time text set here is overwritten in both branches below; the entry for the current
        // hour is labelled and drawn with white backgrounds and red text, while the rest use the
        // background and text colours defined above.
        pIUI.pricelText.text = pDataI.price.ToString();
        pIUI.timeText.text = pDataI.time.ToString()+"时";
        if (nowHour == pDataI.time)
        {
            pIUI.timeText.text = "当前";
            pIUI.bg1.color = Color.white;
            pIUI.bg2.color = Color.white;
            pIUI.pricelText.color = textRedColor;
            pIUI.timeText.color = textRedColor;
        }
        else
        {
            pIUI.timeText.text = pDataI.time.ToString() + "时";
            pIUI.bg1.color = priceItemBg1Color;
            pIUI.bg2.color = priceItemBg2Color;
            pIUI.pricelText.color = textColor;
            pIUI.timeText.color = textColor;
        }
    }

    void RefreshUIData(JSONObject jo)
    {
        Init(JsonUtility.FromJson<FruitMarketUIParams>(jo.ToString()));
    }

    void OnClickSellAllBtn()
    {
        if (_params.fruit_count == 0)
        {
            GameCtrl.GetInstance().OpenToastUI("暂无苹果出售", "");
            return;
        }
        JSONObject data = new JSONObject();
        data.AddField("fruit_price", _params.fruit_price);
        MySentManager.GetInstance().PostRequest("game/market/sell", data, (jo) => {
            Debug.Log(jo);
            if (jo["code"].ToInt() == 0)
            {
                GameCtrl.GetInstance().OpenToastUI("木筐剩余：" + jo["data"]["game"]["beg_count"].ToString(), "已按当前市价自动售卖");
                // Coins before the sale are read from the cached game data and coins after from
                // the response, e.g. 100 before and 250 after animate a rise of 150.
                decimal gold = GameMain.GetInstance().GetGameData().root.total_gold - GameMain.GetInstance().GetGameData().root.used_gold;

                decimal targetNum = jo["data"]["game"]["total_gold"].ToDecimal() - jo["data"]["game"]["used_gold"].ToDecimal();
                decimal jumpNum = targetNum - gold;
                Debug.Log("-----------------OnClickSellAllBtn targetNum " + targetNum);
                GameMain.GetInstance().NumTextJumpAnimation(coinNumText, gold, jumpNum, () =>
                {
                    GameCtrl.GetInstance().OpenFruitMarketUI();
                    GameMain.GetInstance().RefreshAllUI(jo["data"]["game"], 0f);
                });
                // The apple count is zeroed at once, while the market is reopened and all UI
                // refreshed only after the coin animation finishes.
                appleNumText.text = "0";
            }
        }, (error) => {
            GameCtrl.GetInstance().OpenToastUI(error, "交易失败");
            GameCtrl.GetInstance().OpenFruitMarketUI();
        });
    }

    void OnClickShowPriceBtn()
    {

        JSONObject data = new JSONObject();
        // The future-price request is sent only after the ad video succeeds, reusing the same
        // empty body.
        MySentManager.GetInstance().ADVideo(data, () => {
            MySentManager.GetInstance().PostRequest("game/market/futureprice", data, (jo) => {
                Debug.Log(jo);
                if (jo["code"].ToInt() == 0)
                {
                    GameCtrl.GetInstance().OpenToastUI("价格已显示", "操作成功");
                    RefreshUIData(jo["data"]);
                }
            }, (error) => {
                GameCtrl.GetInstance().OpenToastUI(error, "操作失败");
                GameCtrl.GetInstance().OpenFruitMarketUI();
            });
        }, (error) =>
        {
           
        });
    }

    void OnClickCloseBtn()
    {
        GameCtrl.GetInstance().CloseFruitMarketUI();
    }

    public void RefreshPriceUI()
    {
        // Slot i shows entry priceIndex + i; slots past the end of price_items keep whatever they
        // showed before.
        for (int i = 0; i < pricelArray.Length; i++)
        {
            int index = i + priceIndex;
            if (index >= 0 && index < _params.price_items.Length)
            {
                SetPriceItemUI(pricelArray[i], _params.price_items[index]);
            }
        }
    }
}
