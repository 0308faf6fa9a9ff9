using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// While enabled, a click locks the button for interval seconds; it unlocks only if still enabled then.
/// </summary>
public class ButtonClickInterval : MonoBehaviour
{
    public float interval = 0.5f;

    private Button _button;

    private void Awake()
    {
        _button = GetComponent<Button>();
        _button.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        if (!enabled) return;
        _button.interactable = false;
        Invoke(nameof(ResetInteractable), interval);
    }

    private void ResetInteractable()
    {
        if (enabled)
        {
            _button.interactable = true;
        }
    }
}
