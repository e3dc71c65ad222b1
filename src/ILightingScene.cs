/// <summary>
/// Pairs a scene's day-night cycle with its background music, given by a string.
/// </summary>
public interface ILightingScene
{

    EDayNightCycles DayNightCycle
    {
        get;
    }

    //Audio Clip for BGM Loop
    string AudioBGM
    {
        get;
    }

}
