using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds no behaviour; its Start and Update are empty.
/// </summary>
public class BigTree : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
