/// <summary>
/// Gives scenes fixed numbers: 0 is unknown, and the used values form groups 1 to 6, 10 to 12 and
/// 100, with gaps between them.
/// </summary>
public enum SceneList
{
    _UNKNOWN                = 0,
    MainCamera              = 1,
    Background              = 2,
    Loading                 = 3,
    Switching               = 4,
    Overlay                 = 5,
    RetryBox                = 6,
    Launch                  = 10,
    MainScreen              = 11,
    Ingame                  = 12,
    MessageBox              = 100
}
