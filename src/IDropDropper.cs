/// <summary>
/// Exposes only a ushort Level for drop generation to read.
/// </summary>
public interface IDropDropper
{

    //Level of spawn creator
    ushort Level
    {
        get;
    }

}
