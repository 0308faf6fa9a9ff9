/*
 * Presents a reward-collection popup for sunlight, drip or fruit rewards and claims the reward
 * from the server. Init picks the title and icon sprites from the collect type, formats the
 * amount, and chooses one of three button layouts from adRewardType. Each layout stores a deferred
 * action that OnEnable runs, revealing buttons after 1.5 seconds. Clicking a claim button either
 * plays an ad video first or goes straight to DoReceive, which posts to a type-specific endpoint
 * and reports the outcome through the caller's close handler. OnDisable cancels pending reveals
 * and drops the params and every button listener, so each showing needs a fresh Init.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CollectUI : MonoBehaviour
{

	/// <summary>
	/// Caller-supplied settings for one showing; _closeHandler must be non-null, since both a close
	/// and a successful claim call it without a check.
	/// </summary>
	public class UIParams
	{
		/// <summary>
		/// Selects the button layout in Init: 1 is an ad-only single reward, 2 an ad multiplier
		/// with a free option, 3 a direct claim; any other value throws.
		/// </summary>
		public int adRewardType;
		public CollectType collectType;
		public long collectNum;
		public int maxTimes;
		public int crtTimes;
		public int adRate;
		public string pos;
		public string uiType;
		public Action<DoReceiveType, JSONObject, JSONObject> _closeHandler;
	}

	public enum CollectType : int
	{
		MultiSunlight = 0,
		SingleSunlight = 1,
		Drip = 2,
		Fruit = 3,
	}

	public Image imgTitle;
	public GameObject objCollectInfo;
	public Image imgCollectIcon;
	public Text textCollectNum;
	public Text textTimes;
	public Button btnRewardAd;
	public Image singleRate;
	public GameObject multiRate;
	public Image imgRate;
	public Button btnRewardFree;
	public Button btnClose;
	public Sprite[] spRates;

	public Sprite spTextMultiSunlight;
	public Sprite spTextSingleSunlight;
	public Sprite spTextDrip;
	public Sprite spTextFruit;

	public Sprite spIconSunlight;
	public Sprite spIconFruit;
	public Sprite spIconDrip;

	private Action _enableHandler;
	private UIParams _uiParams;

	public void Init(UIParams param)
	{
		Debug.Log("----------------------------- collectUI--Init");
		if (param == null)
		{
			new Exception("params error.");
		}
		_uiParams = param;
		imgTitle.sprite = GetSpriteTitle(_uiParams.collectType);
		imgTitle.SetNativeSize();
		imgCollectIcon.sprite = GetSpriteRewardIcon(_uiParams.collectType);
		imgCollectIcon.SetNativeSize();

		// Drip amounts go through Constant.WaterNumFormat; every other type shows the raw number
		// after the "x " prefix.
		if (_uiParams.collectType == CollectType.Drip)
        {
			textCollectNum.text = "x "+ Constant.WaterNumFormat(_uiParams.collectNum);
		}
        else {
			textCollectNum.text ="x "+ _uiParams.collectNum;
        }
		// Rebuilds the layout immediately so the content-size fitter width reflects the new icon
		// and amount text before the popup is shown.
		LayoutRebuilder.ForceRebuildLayoutImmediate(objCollectInfo.GetComponent<RectTransform>());
		objCollectInfo.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();
		// The layout's deferred reveals run only from OnEnable, so Init needs to be called before
		// the popup is activated; calling it on an already active popup leaves the close button
		// hidden, since every layout hides it here.
		switch (_uiParams.adRewardType)
		{
			case 1:
				SetBtnsAdReceive();
				break;
			case 2:
				SetBtnsRateReceive();
				break;
			case 3:
				SetBtnsDirectReceive();
				break;
			default:
				throw new Exception("ad reward_type error.");
		}
	}

	private void SetBtnsAdReceive()
	{
		multiRate.gameObject.SetActive(true);
		imgRate.sprite = GetSpriteRate(1);
		imgRate.SetNativeSize();
		singleRate.gameObject.SetActive(false);
		btnRewardFree.gameObject.SetActive(false);
		btnClose.gameObject.SetActive(false);

		// No free option in this layout: after 1.5 s only the close button appears, leaving the ad
		// button as the single claim route.
		_enableHandler = () =>
		{
			Invoke("ShowCloseBtn", 1.5f);
		};

		textTimes.gameObject.SetActive(false);

		btnRewardAd.onClick.AddListener(OnClickedAdSingleReward);
	}

	private void SetBtnsRateReceive()
	{
		multiRate.gameObject.SetActive(true);
		imgRate.sprite = GetSpriteRate(_uiParams.adRate);
		imgRate.SetNativeSize();
		singleRate.gameObject.SetActive(false);
		btnRewardFree.gameObject.SetActive(false);
		btnClose.gameObject.SetActive(false);

		_enableHandler = () =>
		{
			Invoke("ShowReceiveFreeBtn", 1.5f);
			Invoke("ShowCloseBtn", 1.5f);
		};

		// A maxTimes of -1 hides the counter; otherwise it shows the remaining uses, e.g. maxTimes
		// 5 and crtTimes 2 display 3.
		if (_uiParams.maxTimes == -1)
		{
			textTimes.gameObject.SetActive(false);
		}
		else {
			textTimes.gameObject.SetActive(true);
			textTimes.text = "今日剩余" + (_uiParams.maxTimes - _uiParams.crtTimes) + "次";
		}


		btnRewardAd.onClick.AddListener(OnClickedAdMultiReward);
		btnRewardFree.onClick.AddListener(OnClickedFreeReward);
	}

	private void SetBtnsDirectReceive()
	{
		multiRate.gameObject.SetActive(false);
		singleRate.gameObject.SetActive(true);

		btnRewardFree.gameObject.SetActive(false);
		btnClose.gameObject.SetActive(false);
		// The claim button stays disabled until EnableRewardAdBtn runs 1.5 s after enabling; in
		// this layout it claims without an ad.
		btnRewardAd.interactable = false;

		_enableHandler = () =>
		{
			Invoke("EnableRewardAdBtn", 1.5f);
			Invoke("ShowCloseBtn", 1.5f);
		};

		textTimes.gameObject.SetActive(false);

		btnRewardAd.onClick.AddListener(OnClickedFreeReward);
	}

	private void ShowCloseBtn()
	{
		btnClose.gameObject.SetActive(true);
	}

	private void ShowReceiveFreeBtn()
	{
		btnRewardFree.gameObject.SetActive(true);
	}

	private void EnableRewardAdBtn()
	{
		btnRewardAd.interactable = true;
	}

	/// <summary>
	/// The close listener is added on every enable and removed in OnDisable, so repeated show/hide
	/// cycles do not stack handlers.
	/// </summary>
	private void OnEnable()
	{
		_enableHandler?.Invoke();
		btnClose.onClick.AddListener(OnClickedClose);
	}

	/// <summary>
	/// Cancels pending Invoke calls so a reveal cannot fire on a hidden popup, then clears the
	/// params and listeners; the layout methods add the claim listeners again on the next Init.
	/// </summary>
	private void OnDisable()
	{
		CancelInvoke();
		_enableHandler = null;
		_uiParams = null;
		btnClose.onClick.RemoveAllListeners();
		btnRewardAd.onClick.RemoveAllListeners();
		btnRewardFree.onClick.RemoveAllListeners();
	}

	private Sprite GetSpriteRewardIcon(CollectType receiveType)
	{
	    switch (receiveType)
	    {
	        case CollectType.MultiSunlight:
	            return spIconSunlight;
	        case CollectType.SingleSunlight:
	            return spIconSunlight;
	        case CollectType.Fruit:
                return spIconFruit;
			case CollectType.Drip:
				return spIconDrip;
	        default:
	            throw new Exception("Unsupported receive type.");
	    }
	}

	private Sprite GetSpriteTitle(CollectType receiveType)
	{
	    switch (receiveType)
	    {
	        case CollectType.MultiSunlight:
	            return spTextMultiSunlight;
	        case CollectType.SingleSunlight:
	            return spTextSingleSunlight;
	        case CollectType.Fruit:
	            return spTextFruit;
			case CollectType.Drip:
				return spTextDrip;
	        default:
	            throw new Exception("Unsupported receive type.");
	    }
	}

	private string GetPosCollect(CollectType receiveType)
	{
	    switch (receiveType)
	    {
	        case CollectType.MultiSunlight:
	            return "sun_collect";
	        case CollectType.SingleSunlight:
	            return "sun_gain";
	        case CollectType.Fruit:
				return "water_collect";
			case CollectType.Drip:
				return "water_collect";
	        default:
	            throw new Exception("Unsupported receive type.");
	    }
	}

	private string GetURLCollect(CollectType receiveType)
	{
		switch (receiveType)
		{
			case CollectType.MultiSunlight:
				return "game/sun/collect";
			case CollectType.SingleSunlight:
				return "game/sun/gain";
			case CollectType.Fruit:
				return "game/water/collect";
			case CollectType.Drip:
				return "game/water/collect";
			default:
				throw new Exception("Unsupported receive type.");
		}
	}

	/// <summary>
	/// Maps a 1-based rate to the sprite array, e.g. adRate 2 returns spRates[1]; values below 1 or
	/// above the array length throw.
	/// </summary>
	private Sprite GetSpriteRate(int adRate)
	{
	    if (adRate < 1 || adRate > spRates.Length)
	    {
	        throw new Exception("Unsupported ad rate.");
	    }
	    return spRates[adRate - 1];
	}

	private void OnClickedClose()
    {
		_uiParams._closeHandler(CollectUI.DoReceiveType.close, null, null);
        GameCtrl.GetInstance().CloseCollectUI();
    }

    private void OnClickedAdMultiReward()
    {
		Debug.Log("看广告翻倍领取");
		JSONObject data = new JSONObject();
		data.AddField("pos", _uiParams.pos);
		data.AddField("ui_type", _uiParams.uiType);
		// The ad video gates the claim: only its success callback runs DoReceive with the doubled
		// flag; a failure only shows a toast, and the popup stays open.
		MySentManager.GetInstance().ADVideo(data, () => {
			DoReceive(true);
		}, (error) =>
		{
			GameCtrl.GetInstance().OpenToastUI(error, "");
		}
		);
    }

    private void OnClickedAdSingleReward()
    {
        Debug.Log("看广告单倍领取");
		JSONObject data = new JSONObject();
		data.AddField("pos", _uiParams.pos);
		data.AddField("ui_type", _uiParams.uiType);
		MySentManager.GetInstance().ADVideo(data, () => {
			DoReceive(false);
		}, (error) =>
		{
			GameCtrl.GetInstance().OpenToastUI(error, "");
		}
		);
	}

	private void OnClickedFreeReward()
    {
        Debug.Log("直接领取");
        DoReceive(false);
    }

    /// <summary>
    /// Builds the claim body from the collect type's pos key, the amount and is_ad, then posts to
    /// the type's endpoint. On success the close handler gets the response and the sent body before
    /// the popup closes; on failure the popup stays open and the whole game UI is refreshed.
    /// </summary>
    private void DoReceive(bool isRateReceive)
    {
        Debug.Log("DoReceive:" + (isRateReceive ? "翻倍领取" : "直接领取"));
		JSONObject data = new JSONObject();
		data.AddField("pos", GetPosCollect(_uiParams.collectType));
        data.AddField("count", _uiParams.collectNum);
        data.AddField("is_ad", isRateReceive);
        Debug.Log("-----------DoReceive data "+ data);
        RequestUtils.Request(GetURLCollect(_uiParams.collectType), data, (res) =>
        {
            Debug.Log("DoReceive 领取成功 res " + res);
            _uiParams._closeHandler(CollectUI.DoReceiveType.success, res, data);
            GameCtrl.GetInstance().CloseCollectUI();
		}, (errorCode, err) =>
        {
             Debug.Log("DoReceive 领取失败：" + err);
            GameMain.GetInstance().RefreshAllUI(null, 0f);
		});
	}

	public enum DoReceiveType : int
	{
		def = 0,
		success = 1,
		fail = 2,
		close = 3,
	}
}
