/*
 * Unity component exposing two background images plus price and time labels as public fields.
 */
using UnityEngine;
using UnityEngine.UI;
public class PriceItem : MonoBehaviour
{
    public Image bg1;
    public Image bg2;
    public Text pricelText; //价格
    public Text timeText; //时间  
}
