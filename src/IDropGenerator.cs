/*
 * Declares a contract that builds a list of counted items from a dropper and a player.
 */
using System.Collections.Generic;

public interface IDropGenerator
{

    //Generate drop list
    List<CountedItem> generateDrops(IDropDropper dropper, Player p);

}
