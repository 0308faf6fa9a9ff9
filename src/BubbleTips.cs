/*
 * Shows a dismissible tip bubble: SetInfo fills the text from a title-then-message template, and
 * the close button or CloseBubbleTips destroys the bubble's whole GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class BubbleTips : MonoBehaviour
{
    public Text infoText;
    public Button closeBtn;

    private const string bubbleStr = "{title}\n{msg}";


    void Start()
    {
        closeBtn.onClick.AddListener(delegate ()
        {
            Destroy(this.gameObject);
        });
    }

    public void SetInfo(string title, string msg)
    {
        infoText.text = bubbleStr.Replace("{title}", title).Replace("{msg}", msg);
    }

    public void CloseBubbleTips()
    {
        Destroy(this.gameObject);
    }
}
