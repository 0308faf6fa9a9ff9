/*
 * A popup for one collected apple that lets the player sell it or store it in a basket. Callers
 * fill the shared UIParams, and Init shows the price and the baskets left. Each action posts the
 * params' pos to its endpoint and, on code 0, reports the outcome through _closeHandler before
 * closing the popup. Of the close types, only sellSuccess and saveCaskSuccess are raised here.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AppleCollectUI : MonoBehaviour
{
    public Text appleNumText;
    public Text sellInfo;
    public Text caskInfo;
    public Button sellBtn;
    public Button caskBtn;
    public Button closeBtn;
    public class UIParams
    {
        public float fruitPrice;
        public int caskNum;
        public string pos;
        /// <summary>
        /// Receives the outcome and some JSON: the data's game object after a sale, or the whole
        /// response after a basket store. It is invoked without a null check, so it must be set
        /// before a request succeeds.
        /// </summary>
        public Action<AppleCollectUICloseType,JSONObject> _closeHandler;
    }

    public enum AppleCollectUICloseType
    {
        def,sellSuccess,sellfail,saveCaskSuccess,saveCaskfail,close
    }
    
    private static UIParams _uiParams;
    public static UIParams GetParamsInstance()
    {
        if (_uiParams == null)
        {
            _uiParams = new UIParams();
        }
        return _uiParams;
    }

    void Start()
    {
        sellBtn.onClick.AddListener(OnClickSell);
        caskBtn.onClick.AddListener(OnClickCask);
        closeBtn.onClick.AddListener(() =>
        {
            GameCtrl.GetInstance().CloseAppleCollectUI();
        });
    }

    public void Init(UIParams param)
    {
        _uiParams = param;
        // The count shown is fixed at one.
        appleNumText.text = "x "+1;
        sellInfo.text = "当前价格：" + param.fruitPrice + "金币";
        caskInfo.text = "木筐剩余：" + param.caskNum + "个";
    }

    public void OnClickSell()
    {
        // At tutorial step 7 the sell button only advances the tutorial to step 8 and sends no
        // request.
        if (HelpUI.StepNum == HelpUI.HelpState.HelpStep7)
        {
            HelpUI.GetInstance().CloseALL();
            HelpUI.GetInstance().CheckHelp(HelpUI.HelpState.HelpStep8);
            return;
        }
        
        JSONObject ja = new JSONObject();
        ja.AddField("pos", _uiParams.pos);
        MySentManager.GetInstance().PostRequest("game/fruit/gainsell", ja, jo =>
        {
            if (jo["code"].ToInt() == 0)
            {
                Debug.Log($"---------------------FRUIT_GAINSELL- jo {jo}");
                _uiParams._closeHandler(AppleCollectUICloseType.sellSuccess, jo["data"]["game"]);
                GameCtrl.GetInstance().CloseAppleCollectUI();
            }
        }, error =>
        {
            GameCtrl.GetInstance().OpenToastUI(error, "操作失败");
        });
    }

    public void OnClickCask()
    {
        JSONObject ja = new JSONObject();
        ja.AddField("pos", _uiParams.pos);
        MySentManager.GetInstance().PostRequest("game/fruit/gain", ja, jo =>
        {
            if (jo["code"].ToInt() == 0)
            {
                Debug.Log($"---------------------FRUIT_GAIN- jo {jo}");
                _uiParams._closeHandler(AppleCollectUICloseType.saveCaskSuccess, jo);
                GameCtrl.GetInstance().CloseAppleCollectUI();
            }
            else
            {
                // A sale the server refuses is silent, but a refused basket store shows the server message.
                if (jo.HasField("msg"))
                {
                    GameCtrl.GetInstance().OpenToastUI(jo["msg"].str, "操作失败");
                }
            }
        }, error =>
        {
            GameCtrl.GetInstance().OpenToastUI(error, "操作失败");
        });
    }
}
