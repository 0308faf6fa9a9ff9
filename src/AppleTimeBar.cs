using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the text and slider that Apple drives directly.
/// </summary>
public class AppleTimeBar : MonoBehaviour
{
    #region Public

    public Text timeText;
    public Slider progressBar;

    #endregion

    // Start is called before the first frame update
    void Start()
    {
    }

    /// <summary>
    /// Sets nothing; the owning Apple writes the text and slider itself.
    /// </summary>
    public void SetTime(float s)
    {
    }
}
