/// <summary>
/// Names of the events sent through EventBus.
/// </summary>
public static class EventDef
{
    public const string REFRESH_TURNTABLE_DATA = "REFRESH_TURNTABLE_DATA";
    public const string WX_LOGIN_SUCCESS = "WX_LOGIN_SUCCESS";
    public const string LOAD_TURNTABLE_DATA_SUCCESS = "LOAD_TURNTABLE_DATA_SUCCESS";
}
