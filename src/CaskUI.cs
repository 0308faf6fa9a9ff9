/*
 * A basket panel that shows the baskets left, the apples left and their sale value, with a button
 * that opens the fruit market and closes this panel. Init fills the text templates by plain
 * replacement, e.g. 12 apples at price 5 gives 60 coins.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CaskUI : MonoBehaviour
{
    public Image caskImage;
    public Text caskNumText;
    public Text appleNumText;
    public Text coinText;
    public Button goSellBtn;
    public Button closeBtn;

    public Sprite[] caskImageSArray;
    
    public class CaskUIParams
    {
        public float cask_count;
        public float fruit_count;
        public float fruit_price;
    }
    
    private static CaskUIParams _params;
    /// <summary>
    /// The braced placeholders are swapped with Replace, not string.Format, so their names must
    /// match the ones used in Init.
    /// </summary>
    private const string caskNumStr = "木筐剩余:{n}个";
    private const string appleNumStr = "苹果剩余:{n}个";
    private const string coinTextStr = "当前售价:{pricel}金币/个，出售可得{coin}金币";

    public static CaskUIParams GetParamsInstance()
    {
        if (_params == null)
        {
            _params = new CaskUIParams();
        }
        return _params;
    }

    public void Init(CaskUIParams m_params)
    {
        _params = m_params;
        caskNumText.text = caskNumStr.Replace("{n}",m_params.cask_count.ToString());
        appleNumText.text = appleNumStr.Replace("{n}",m_params.fruit_count.ToString());
        coinText.text = coinTextStr.Replace("{pricel}",m_params.fruit_price.ToString()).Replace("{coin}",(m_params.fruit_count * m_params.fruit_price).ToString());
        // The sprite is picked by apple count: 0 uses index 0, above 0 and below 20 uses index 1,
        // and 20 or more uses index 2. A negative count keeps the current sprite.
        if (m_params.fruit_count == 0)
        {
            caskImage.sprite = caskImageSArray[0]; 
        } 
        else if (m_params.fruit_count > 0 && m_params.fruit_count < 20)
        {
            caskImage.sprite = caskImageSArray[1]; 
        }
        else if (m_params.fruit_count >= 20)
        {
            caskImage.sprite = caskImageSArray[2]; 
        }
       
    }

    void Start()
    {
        goSellBtn.onClick.AddListener(() =>
        {
            GameCtrl.GetInstance().OpenFruitMarketUI();
            GameCtrl.GetInstance().CloseCaskUI();
        });
        closeBtn.onClick.AddListener(() =>
        {
            GameCtrl.GetInstance().CloseCaskUI();
        });
    }
}
