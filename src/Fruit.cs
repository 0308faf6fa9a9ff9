using UnityEngine;

/// <summary>
/// Base of Apple; the stages follow the server's fruit_config, RIPE after the fourth.
/// </summary>
public class Fruit : MonoBehaviour
{
    public enum GrowState
    {
        GROW1,
        GROW2,
        GROW3,
        GROW4,
        RIPE
    }
}
