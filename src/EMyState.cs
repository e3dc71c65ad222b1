/// <summary>
/// Saved state of a room condition or event; 0 means nothing happened yet.
/// </summary>
public enum EMyState
{
    None = 0,
    Triggered = 1,
    Cleared = 2
}
