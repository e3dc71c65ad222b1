/*
 * Implements the Developer-rank "item" chat command, which splits the typed words into
 * subcommands. create puts an item into the caller's backpack. spawndrop fills a drop container
 * and asks the drop manager to spawn it at the caller's position. search lists matching item
 * database names five per page, and help answers per category. Execute reads the first word, then
 * either hands the remaining words to doCreate, doSpawndrop or doHelp or handles search itself.
 * Every path ends in SendResponse or SendErrorResponse and acts on CurPlayer, the player who typed
 * the command.
 */
using System;
using System.Text;
using UnityEngine;

[ChatCommandAttribute("item", "todo", EServerRank.Developer)]
public class ItemChatCommand : BaseChatCommand
{
    public ItemChatCommand()
    {
    }

    protected override void Execute(string[] args)
    {
        // With no arguments only usage is shown; {0} in each line is filled with the command name
        // as typed, in lower case.
        if (args.Length == 0)
        {
            var helpText = new StringBuilder();
            helpText.AppendLine("/{0} create [id]");
            helpText.AppendLine("/{0} create equipment [?cfg]");
            helpText.AppendLine("/{0} create gem [?cfg]");
            helpText.AppendLine("/{0} create resource [?cfg]");
            helpText.AppendLine("/{0} spawndrop itemdb [id]");
            helpText.AppendLine("/{0} spawndrop equipment [?cfg]");
            helpText.AppendLine("/{0} spawndrop gem [?cfg]");
            helpText.AppendLine("/{0} spawndrop resource [?cfg]");
            helpText.AppendLine("/{0} spawndrop gold [?cfg]");
            helpText.AppendLine("/{0} search [?id]");
            helpText.AppendLine("/{0} help equipment");
            helpText.AppendLine("/{0} help gem");
            helpText.AppendLine("/{0} help resource");
            helpText.AppendLine("/{0} help gold");
            SendResponse(helpText.ToString(), CurCommand);

            return;
        }

        // Each handler reads its own first word at args[0], so it receives the words after the
        // subcommand; search instead keeps the full array and reads args[1] and args[2].
        switch (args[0])
        {
            case "create": doCreate(args.popFirstElement()); break;
            case "spawndrop": doSpawndrop(args.popFirstElement()); break;
            case "help": doHelp(args.popFirstElement()); break;

            case "search":
                {
                    // A missing search word leaves an empty string, and the word is wrapped in
                    // percent signs on both sides before it goes to the database lookup.
                    var search = args.Length >= 2 ? args[1] : string.Empty;
                    var similar = ItemDatabase.Instance.getSimilarItemNames("%" + search + "%");
                    if (similar.Length == 0)
                    { 
                        SendErrorResponse("Was not able to find any item id!");
                    }
                    else
                    {
                        // Pages are numbered from 0 and default to the first page; a third word
                        // that is not an unsigned number ends the search with an error.
                        uint page = 0;
                        if (args.Length >= 3 && !uint.TryParse(args[2], out page))
                        { 
                            SendErrorResponse("Page parameter is invalid!", args[1]);
                            break;
                        }

                        var text = new StringBuilder();
                        int perPage = 5;

                        // Example with 12 matches: page 1 gives start 5 and end 10, and page 2
                        // gives start 10 and end 12 because Min caps it at the match count. Page 3
                        // gives start 15 and end 12, which the check below rejects.
                        int start = perPage * (int)page;
                        int end = Mathf.Min(start + perPage, similar.Length);
                        
                        // end is at most start when the page begins past the last match; the last
                        // page is (Length - 1) / perPage, so 10 matches allow pages 0 and 1.
                        if (end <= start)
                        {
                            SendErrorResponse("The page you choosed is empty! Page cannot be greater than {0}!",
                                (similar.Length - 1) / perPage);
                            break;
                        }

                        // {0} is filled with the total match count passed to SendResponse; a
                        // leading "..., " shows that earlier pages exist, and the trailing "..."
                        // that later ones do.
                        text.Append("Found {0} items: ");
                        if (page > 0) text.Append("..., ");
                        for (int i = start; i < end; i++)
                        {
                            if (i > start) text.Append(", ");
                            text.Append(similar[i]);
                        }

                        if (similar.Length > end) text.Append("...");

                        SendResponse(text.ToString(), similar.Length);
                    }
                }
                break;

            default:
                SendErrorResponse("Unknown subcommand {0}!", args[0]);
                break;
        }
    }

    private void doCreate(params string[] args)
    {
        // The switch sets at most one of these: item for a generated item, which is added as a
        // single unit, or countedItem for a database item with a count. Both stay null on every
        // error path, so nothing is added.
        ItemBase item = null;
        CountedItem countedItem = null;

        if (args.Length == 0)
        {
            SendErrorResponse("Need to specify a valid itemid!");
            return;
        }

        switch (args[0])
        {
            // The three generator cases build a random item at the caller's level; the generators'
            // other arguments are passed as they stand.
            case "equipment":
                item = EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate()
                    .setLevel(CurPlayer.Level));
                break;
            case "gem":
                item = GemGenerator.create(EGemType.All, EGemStage.All, CurPlayer.Level, 1f);
                break;
            case "resource":
                item = ResourceGenerator.create(EResourceType.All, EResourceCategory.All, CurPlayer.Level, 1f);
                break;

            default:
                // Any other word is taken as an item database id and must exist there.
                if (string.IsNullOrEmpty(args[0]) || !ItemDatabase.Instance.HasItem(args[0]))
                {
                    SendErrorResponse("Need to specify a valid itemid!");
                    return;
                }

                // The optional count must parse as a ushort (0 to 65535), so "70000" or "abc"
                // fails. The break leaves countedItem null, so nothing is added after the error.
                ushort count = 1;
                if (args.Length > 1 && !ushort.TryParse(args[1], out count))
                {
                    SendErrorResponse("Item count is invalid!");
                    break;
                }

                countedItem = new CountedItem(
                    ItemDatabase.Instance.CreateItem(args[0]),
                    count);
                break;
        }

        if (item != null)
        {
            // A false result from receiveItem is reported as a full backpack.
            if (CurPlayer.receiveItem(new CountedItem(item, 1), ECauseReason.Bonus))
            {
                SendResponse("Successfully added {0} to your backpack!", item.ID);
            }
            else
            {
                SendErrorResponse("Backpack seems to be full! Wasn't able to add {0}.", item.ID);
            }
        }

        if (countedItem != null)
        {
            if (CurPlayer.receiveItem(countedItem, ECauseReason.Bonus))
            {
                // {1:n0} prints the count with group separators and no decimals, so 1500 shows as
                // 1,500 under an English culture.
                SendResponse("Successfully added {1:n0}x {0} to your backpack!",
                    countedItem.ID, countedItem.Count);
            }
            else
            {
                SendErrorResponse("Backpack seems to be full!  Wasn't able to add {1:n0}x {0}.",
                    countedItem.ID, countedItem.Count);
            }
        }
    }
     
    /// <summary>
    /// Here "/item spawndrop" with nothing after it is answered with an error before args[0]
    /// is read.
    /// </summary>
    private void doSpawndrop(params string[] args)
    {
        // Each valid generator below adds exactly one drop group to this container.
        ItemDropContainer container = new ItemDropContainer();

        if (args.Length == 0)
        {
            SendErrorResponse("Need to specify a valid generator!");
            return;
        }

        switch (args[0])
        {
            case "itemdb":
                // The itemdb generator needs a second word that names an existing item id; without
                // it the method returns before anything is spawned.
                if (args.Length < 2 || string.IsNullOrEmpty(args[1]) || !ItemDatabase.Instance.HasItem(args[1]))
                {
                    SendErrorResponse("Need to specify a valid itemid!", args[0]);
                    return;
                }

                // The equipment, gem and resource cases each wrap a single drop in a
                // DGChancedDropGroup, while gold uses a DGMoneyDropGroup.
                container.addDropGroup(new DGChancedDropGroup(new DGItemDrop(args[1])));
                break;
            case "equipment":
                container.addDropGroup(new DGChancedDropGroup(new DGEquipmentDrop(1f)));
                break;
            case "gem":
                container.addDropGroup(new DGChancedDropGroup(new DGGemDrop(1f, EGemType.All, EGemStage.All)));
                break;
            case "resource":
                container.addDropGroup(new DGChancedDropGroup(new DGResourceDrop(1f, EResourceType.All, EResourceCategory.All)));
                break;
            case "gold":
                container.addDropGroup(new DGMoneyDropGroup(1f, 1f));
                break;

            default:
                // An unknown generator adds no group, and the spawn below runs only when
                // GeneratorCount is above zero.
                SendErrorResponse("Generator {0} is invalid!", args[0]);
                break;
        }

        if (container.GeneratorCount > 0)
        {
            // Drops are generated at the caller's position, region and dungeon, with a
            // DropDropperHelper built from the caller's level.
            DropManager.Instance.GenerateDropsForPlayer(CurPlayer.Position, CurPlayer.RegionID,
                CurPlayer.DungeonID, new DropDropperHelper(CurPlayer.Level), container);
            SendResponse("Successfully spawned a drop!");
        }
    }

    private void doHelp(params string[] args)
    {
        var text = new StringBuilder();

        // Without a category there is no args[0] for the final reply to read, so the method
        // returns here.
        if (args.Length == 0)
        {
            SendErrorResponse("Need to specify a help category!");
            return;
        }

        switch (args[0])
        {
            case "equipment":
                text.Append("Config for equipment not implemented yet.");
                break;
            case "gem":
                text.Append("Config for gem not implemented yet.");
                break;
            case "resource":
                text.Append("Config for resource not implemented yet.");
                break;
            case "gold":
                text.Append("Config for gold not implemented yet.");
                break;

            default:
                text.Append("Unknown help category {1}!");
                break;
        }

        // All branches share this call: {0} receives CurCommand and {1} receives the category
        // word, which only the unknown-category text uses.
        SendResponse(text.ToString(), CurCommand, args[0]);
    }
}
