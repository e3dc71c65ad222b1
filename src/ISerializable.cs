/*
 * Declares a contract for writing an object into a MemoryStream that the caller supplies.
 */
using System.IO;

public interface ISerializable
{

    void Serialize(MemoryStream ms);


}
