/*
 * Holds the two texts that WaterHole fills with the water amount and growth time.
 */
using UnityEngine;
using UnityEngine.UI;
/// <summary>
///  水锅的提示
/// </summary>
public class WaterHoleTips : MonoBehaviour
{
    public Text waterNumText;

    public Text timeText;
}
