/*
 * Implements the Developer-rank "mob" command with three subcommands. spawn creates a database mob
 * at the caller's position, search lists matching mob database names five per page, and removeall
 * destroys every entity tagged as a mob. Execute switches on the first word twice. The first
 * switch only parses and checks the spawn words into locals, and the second performs the action,
 * so a spawn is attempted only after every given word has parsed.
 */
using System.Text;
using UnityEngine;

[ChatCommandAttribute("mob", "Spawn monster", EServerRank.Developer)]
public class MobChatCommand : BaseChatCommand
{
    public MobChatCommand()
    {
    }

    protected override void Execute(string[] args)
    {
        if (args.Length == 0)
        {
            var helpText = new StringBuilder();
            helpText.AppendLine("/{0} spawn [dbid] [?level] [?stage] [?difficulty]");
            helpText.AppendLine("/{0} search [%search%] [?page]");
            helpText.AppendLine("/{0} removeall");
            SendResponse(helpText.ToString(), CurCommand);

            return;
        }

        // These defaults apply when optional spawn words are left out: the caller's level, the
        // Normal stage and a difficulty of 0.
        string dbid = string.Empty;
        ushort level = CurPlayer.Level;
        EMobStage stage = EMobStage.Normal;
        float difficulty = 0f;

        switch (args[0])
        {
            case "spawn":
                if (args.Length >= 2) dbid = args[1];
                else 
                {
                    SendErrorResponse("Need to specify a mob-dbid!");
                    return;
                }

                if (args.Length >= 3 && !ushort.TryParse(args[2], out level))
                {
                    SendErrorResponse("Invalid level parameter!"); return;
                }

                if (args.Length >= 4 && !TryGetMobStage(args[3], out stage))
                {
                    SendErrorResponse("Invalid stage parameter!"); return;
                }

                // float.TryParse uses the current culture, so whether "1.5" or "1,5" parses
                // depends on the server's culture settings.
                if (args.Length >= 5 && !float.TryParse(args[4], out difficulty))
                {
                    SendErrorResponse("Invalid difficulty parameter!"); return;
                }
                break;
        }

        switch (args[0])
        {
            case "spawn":
                {
                    // The typed id is replaced by one similar database name; an empty or null
                    // result means no match, and the error repeats the word as typed in args[1].
                    dbid = MobDatabase.Instance.getOneSimilarMobName(dbid);

                    if (string.IsNullOrEmpty(dbid))
                    {
                        SendErrorResponse("Could not find a mob with {0} as an ID!", args[1]);
                    }
                    else
                    {
                        spawnMob(dbid, CurPlayer.Position, level, stage, difficulty);
                        SendResponse("Succesfully spawned a mob!");
                    }
                }
                break;

            case "search":
                // Unlike the item command's search, this search requires a word; paging works the
                // same way, with five names per page starting at page 0.
                if (args.Length < 2)
                {
                    SendErrorResponse("Need to specify a search string!");
                    break;
                }

                var similar = MobDatabase.Instance.getSimilarMobNames("%"+args[1]+"%");
                if (similar.Length == 0)
                { 
                    SendErrorResponse("Was not able to find any mob id!");
                }
                else
                {
                    uint page = 0;
                    if (args.Length >= 3 && !uint.TryParse(args[2], out page))
                    { 
                        SendErrorResponse("Page parameter is invalid!", args[1]);
                        break;
                    }

                    var text = new StringBuilder();
                    int perPage = 5;

                    // Example with 7 matches: page 0 lists entries 0 to 4 and ends with "...", and
                    // page 1 lists entries 5 and 6 after "..., ". Page 2 starts at 10, past the
                    // end, and is rejected with 1 named as the last page.
                    int start = perPage * (int)page;
                    int end = Mathf.Min(start + perPage, similar.Length);
                    
                    if (end <= start)
                    {
                        SendErrorResponse("The page you choosed is empty! Page cannot be greater than {0}!",
                            (similar.Length - 1) / perPage);
                        break;
                    }

                    text.Append("Found {0} mobs: ");
                    if (page > 0) text.Append("..., ");
                    for (int i = start; i < end; i++)
                    {
                        if (i > start) text.Append(", ");
                        text.Append(similar[i]);
                    }

                    if (similar.Length > end) text.Append("...");

                    SendResponse(text.ToString(), similar.Length);
                }
                break;

            case "removeall":
                // getAllEntitiesWithTag yields integer entity ids, which getEntity<Mob> turns back
                // into mob objects before DestroyMe is called.
                foreach (int i in EntityManager.Instance.getAllEntitiesWithTag(CGlobals.ENTITYTAG_MOB))
                {
                    EntityManager.Instance.getEntity<Mob>(i).DestroyMe();               
                }
                SendResponse("Destroyed all mobs!");
                break;

            default:
                SendErrorResponse("Unknown subcommand {0}.", args[0]);
                break;
        }
    }

    private Mob spawnMob(string dbID, Vector3 position, ushort level, EMobStage stage, float difficulty)
    {
        // The biome at the position supplies the region id the database spawn needs; with no biome
        // the method returns null and spawns nothing.
        var biome = TalDoriaWorldGen.getBiomeFromPosition(position);

        if(biome == null)
        {
            return null;
        }

        return MobDatabase.Instance.SpawnMob(dbID, position, level, stage, difficulty, biome.RegionID);
    }
}
