/*
 * Shows an icon with a number label. The setters store values and apply them at once, and Start
 * reapplies the stored values so values set before Start still appear.
 */
using UnityEngine;
using UnityEngine.UI;

public class BarIconAndNum : MonoBehaviour
{
    public Image imgIcon;
    public Text textNum;
    public Sprite spIcon;

    public void SetIcon(Sprite icon)
    {
        spIcon = icon;
        imgIcon.sprite = spIcon;
        imgIcon.SetNativeSize();
    }

    public void SetText(string text)
    {
        _text = text;
        textNum.text = text;
    }

    string _text = "";

    // Start is called before the first frame update
    void Start()
    {
        imgIcon.sprite = spIcon;
        imgIcon.SetNativeSize();
        textNum.text = _text;
    }
}
