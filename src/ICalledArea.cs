/// <summary>
/// Difficulty bounds are ushort, so each lies within 0 to 65535.
/// </summary>
public interface ICalledArea
{

    //Name of area
    string AreaNameKey
    {
        get;
    }


    //Color of name
    UnityEngine.Color AreaColor
    {
        get;
    }


    //Minimum difficulty
    ushort MinAreaDifficulty
    {
        get;
    }


    //Maximum difficulty
    ushort MaxAreaDifficulty
    {
        get;
    }

}
