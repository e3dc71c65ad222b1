/*
 * Passes a character record through the savegame store without waiting: it serializes a new
 * DBCharacter and saves it to test.dat with a true flag and a boxed integer as the extra argument.
 * It then loads the file back with that same object, rebuilds the character and logs its
 * customization name.
 */
using System.IO;
using UnityEngine;

public class DebugTest_DataManager : MonoBehaviour
{
    private void Start()
    {
        DBCharacter c1 = new DBCharacter(10031, new IDTicket(),
            new CharacterCustomizationToken("abca", ESpeciesGender.Male, Color.white, Color.white, Color.white, Color.white, 0, EPlayerSpecies.Human, EPlayerClass.Knight, ESkilltree.Paladin),
            false);

        MemoryStream ms = new MemoryStream();

        c1.Serialize(ms);

        object c = 1374813782;

        BaseManager<SGDataManager>.Instance.SaveSavegameData("test.dat", true, c, ms);

        MemoryStream ms2 = BaseManager<SGDataManager>.Instance.LoadSavegameData("test.dat", c);

        DBCharacter c2 = new DBCharacter(ms2);

        Debug.Log(c2.Customization.Name);
    }
}
